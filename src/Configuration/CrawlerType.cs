/*
 * Two crawler kinds; Browser is zero, but the audit settings constructor picks Bot.
 */
namespace Dalrotix.Common.Configuration
{
    public enum CrawlerType
    {
        Browser,
        Bot
    }
}
