/*
 * Contract of read-write switches for link handling: URL rewriting options, a long run of boolean
 * flags about what to follow, crawl and analyse, and two integer URL limits for Google data. It
 * carries no behaviour, so each implementer decides what a switch does. Many names match
 * properties of WebsiteAuditCrawlSettings, but that class does not declare this interface, and
 * some names differ, such as CrawlDisallowedUrls against DoCrawlDisallowedUrls.
 */
namespace Dalrotix.Common.Configuration
{
    public interface IHyperLinkParserConfiguration
    {
        bool RemoveAllParameters { get; set; }
        bool LowerCaseUris { get; set; }
        string ParametersToRemove { get; set; }
        
        bool IsStagingSite { get; set; }
        bool RespectRobotsDirectives { get; set; }
        bool ResourceAnalysis { get; set; }
        bool KeepJavaScriptQueryStringParams { get; set; }
        bool KeepStyleSheetQueryStringParams { get; set; }
        bool CheckingUrlData { get; set; }
        bool CrawlAmpUrls { get; set; }
        bool InternationalAnalysis { get; set; }
        bool DontCrawlAlternateUrls { get; set; }
        bool DontCrawlCanonicalUrls { get; set; }
        bool DontCrawlPaginationUrls { get; set; }
        bool IgnoreNoindex { get; set; }
        bool RewriteStagingCanonicalUrls { get; set; }
        bool FollowInternalNofollowLinks { get; set; }
        bool FollowExternalNofollowLinks { get; set; }
        bool CrawlDisallowedUrls { get; set; }
        bool CrawlNoindexedUrls { get; set; }
        bool DoImageAnalysis { get; set; }
        bool DoCssAnalysis { get; set; }
        bool DoJavaScriptAnalysis { get; set; }
        bool DoPluginsAnalysis { get; set; }
        bool DoVideoAnalysis { get; set; }
        bool DoIframeAnalysis { get; set; }
        bool DoAudioAnalysis { get; set; }
        bool DoFontAnalysis { get; set; }

        /// <summary>
        /// Plain ints with no range enforced here; WebsiteAuditCrawlSettings starts its like-named
        /// limits at 100000.
        /// </summary>
        int GoogleAnalyticsUrlLimit { get; set; }
        int GoogleSearchConsoleUrlLimit { get; set; }
    }
}
