/*
 * Groups metrics under a title; the constructor starts Items as an empty list, so callers can add
 * without a null check.
 */
using System.Collections.Generic;

namespace Dalrotix.Common.Google.GoogleAnalytics
{
    public class GoogleAnalyticsMetricsGroup
    {
        public string Title { get; set; }

        public List<GoogleAnalyticsMetric> Items { get; set; }

        public GoogleAnalyticsMetricsGroup()
        {
            Items = new List<GoogleAnalyticsMetric>();
        }
    }
}
