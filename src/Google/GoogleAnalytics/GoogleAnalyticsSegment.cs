/*
 * Names an analytics segment by id and type; GoogleAnalyticsSettings defaults to a built-in
 * organic one.
 */
namespace Dalrotix.Common.Google.GoogleAnalytics
{
    public class GoogleAnalyticsSegment
    {
        public string SegmentId { get; set; }

        public string Name { get; set; }

        public string Type { get; set; }
    }
}
