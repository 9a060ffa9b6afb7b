/*
 * Identifies an analytics goal by numeric id and display name.
 */
namespace Dalrotix.Common.Google.GoogleAnalytics
{
    public class GoogleAnalyticsGoal
    {
        public int Id { get; set; }

        public string Name { get; set; }
    }
}
