/*
 * Describes one content scraper rule by position, name, pattern, type and location, plus an
 * attribute string.
 */
namespace Dalrotix.Common.Scraper
{
    public class ContentScraperSettings
    {
        public int Position { get; set; }

        public string Name { get; set; }

        public string Pattern { get; set; }

        public ContentScraperType Type { get; set; }

        public ContentScraperLocation Location { get; set; }

        public string Attribute { get; set; }
    }
}
