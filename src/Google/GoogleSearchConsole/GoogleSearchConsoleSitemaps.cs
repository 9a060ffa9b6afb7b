/*
 * Maps Search Console sitemap JSON onto objects through Newtonsoft attributes: the wrapper reads
 * the "sitemap" array and each entry reads its path, dates, flags, type, counts and contents.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Dalrotix.Common.Google.GoogleSearchConsole
{
    public class GoogleSearchConsoleSitemaps
    {
        [JsonProperty("sitemap")]
        public List<GoogleSearchConsoleSitemap> Sitemaps { get; set; }
    }

    public class GoogleSearchConsoleSitemap
    {
        /// <summary>
        /// Id, GoogleSearchConsoleSitemapId, WebsiteAuditCrawlId and the nested Sitemaps list carry
        /// no JsonProperty, so JSON fills them only under matching names; otherwise they stay 0 or
        /// null, and absent dates stay DateTime.MinValue.
        /// </summary>
        public long Id { get; set; }

        public long GoogleSearchConsoleSitemapId { get; set; }

        public long WebsiteAuditCrawlId { get; set; }

        [JsonProperty("path")]
        public string Path { get; set; }
        [JsonProperty("lastSubmitted")]
        public DateTime LastSubmitted { get; set; }
        [JsonProperty("isPending")]
        public bool IsPending { get; set; }
        [JsonProperty("isSitemapsIndex")]
        public bool IsSitemapsIndex { get; set; }
        [JsonProperty("type")]
        public string Type { get; set; }
        [JsonProperty("lastDownloaded")]
        public DateTime LastDownloaded { get; set; }
        [JsonProperty("warnings")]
        public long Warnings { get; set; }
        [JsonProperty("errors")]
        public long Errors { get; set; }
        [JsonProperty("contents")]
        public List<GoogleSearchConsoleSitemapContents> Contents { get; set; }

        public List<GoogleSearchConsoleSitemap> Sitemaps { get; set; }
    }
}
