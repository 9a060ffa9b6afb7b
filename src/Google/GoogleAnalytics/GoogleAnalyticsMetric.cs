/*
 * Describes one analytics metric: its code, display name and group label.
 */
namespace Dalrotix.Common.Google.GoogleAnalytics
{
    public class GoogleAnalyticsMetric
    {
        public string Code { get; set; }

        public string Name { get; set; }

        public string Group { get; set; }
    }
}
