/*
 * Collects the options for one analytics report: the account, profile and property to read, the
 * metrics, segment, sampling and device filters, the date range, and switches for URL handling.
 */
using System;

namespace Dalrotix.Common.Google.GoogleAnalytics
{
    public class GoogleAnalyticsSettings
    {
        public int GoogleAccountId { get; set; }

        public int AccountId { get; set; }

        public int ProfileId { get; set; }

        public string WebPropertyId { get; set; }

        public string Name { get; set; }

        public GoogleAnalyticsMetric[] Metrics { get; set; }

        public string SamplingLevel { get; set; }

        public GoogleAnalyticsSegment Segment { get; set; }

        public int Days { get; set; }

        public int UrlLimit { get; set; }

        public DateTime FromDate { get; set; }

        public DateTime ToDate { get; set; }

        public string Currency { get; set; }

        public string DefaultPage { get; set; }

        public string WebSiteUrl { get; set; }

        public string Timezone { get; set; }

        public bool EcommerceTracking { get; set; }

        public bool RemoveDefaultPage { get; set; }

        public bool ExcludeQuerystringParameters { get; set; }

        public string Device { get; set; }

        /// <summary>
        /// Defaults give a 30-day window, an empty rather than null metric array, device "all" and
        /// DEFAULT sampling; FromDate, ToDate and UrlLimit keep their type defaults,
        /// DateTime.MinValue and 0, until set.
        /// </summary>
        public GoogleAnalyticsSettings()
        {
            Days = 30;
            Metrics = new GoogleAnalyticsMetric[0];
            // The default segment is the built-in one whose id is the filter expression
            // ga:medium==organic.
            Segment = new GoogleAnalyticsSegment()
            {
                Name = "organic" ,
                Type = "BUILT_IN",
                SegmentId = "ga:medium==organic"
            };
            Device = "all";
            SamplingLevel = "DEFAULT";
        }
    }
}
