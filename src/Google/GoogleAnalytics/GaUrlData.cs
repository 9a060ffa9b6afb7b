/*
 * Holds one path's analytics figures for a website audit crawl, tied to the crawl by
 * WebsiteAuditCrawlId and carrying the path as text and as a long hash; counts are whole numbers
 * while rates, averages and UniquePageviews are decimals.
 */
namespace Dalrotix.Common.Google.GoogleAnalytics
{
    internal class GaUrlData
    {
        public long Id { get; set; }

        public long WebsiteAuditCrawlId { get; set; }

        public string Path { get; set; }

        public long UrlHash { get; set; }

        public long Pageviews { get; set; }

        public long Sessions { get; set; }

        public decimal PageviewsPerSession { get; set; }

        public decimal UniquePageviews { get; set; }

        public decimal BounceRate { get; set; }

        public decimal AvgTimeOnPage { get; set; }

        public decimal EntranceRate { get; set; }

        public long OrganicSearches { get; set; }

        public long GoalCompletionsAll { get; set; }

        public decimal GoalConversionRateAll { get; set; }
    }
}
