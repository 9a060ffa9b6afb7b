/*
 * Holds every option for one website audit crawl and seeds the options with defaults in the
 * constructor. The constructor sets limits, feature switches, user-agent strings, SEO length
 * thresholds and a Google date window, then copies the day count and URL limits into new Google
 * Analytics and Search Console settings objects. SyncSettings reworks values that are already set:
 * it fills null tri-state flags, forces some switches on, and moves the two older throttle fields
 * onto the newer ones. GetContentSearchItems expands bulk search items into one item per term and
 * caches the result in DisplayContentSearchItems.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dalrotix.Common.Extensions;
using Dalrotix.Common.Google.GoogleAnalytics;
using Dalrotix.Common.Google.GoogleSearchConsole;
using Dalrotix.Common.Google.GoogleSheets;
using Dalrotix.Common.Scraper;

namespace Dalrotix.Common.Configuration
{
    public class WebsiteAuditCrawlSettings
    {
        private bool _DoCrawlDisallowedUrls;

        public int WebVitalsSample { get; set; } = 10;
        /// <summary>
        /// Property initializers run before the constructor body, so both limits already hold
        /// 100000 when the constructor copies them into the Google settings objects. Setting them
        /// later does not reach those objects through this class.
        /// </summary>
        public int GoogleAnalyticsUrlLimit { get; set; } = 100000;
        public int GoogleSearchConsoleUrlLimit { get; set; } = 100000;
        /// <summary>
        /// Differs from ChromeSettings, whose DeviceName defaults to "IPhoneX".
        /// </summary>
        public string MobileDeviceName { get; set; } = "Moto G4";
        public bool EnableShadowDom { get; set; } = true;
        public PerformanceBudget PerformanceBudget { get; set; } = new PerformanceBudget();

        /// <summary>
        /// Assigns defaults through the public setters, so any property not set after construction
        /// keeps these values. Many flags not named here stay false or null.
        /// </summary>
        public WebsiteAuditCrawlSettings()
        {
            // defaults
            this.CrawlerType = CrawlerType.Bot;
            this.CrawlPagesOutsideOfDirectory = true;
            this.AcceptLanguage = "en-US";
            this.DoSaveDisallowedUrls = false;
            this.MaximumPagesToCrawl = 500000;
            this.MaximumPageSizeInBytes = 256000;
            this.MaximumCrawlDepth = 50;
            this.MaximumRetryCount = 1;
            this.MinimumRetryDelayInMilliseconds = 2000;
            this.JavaScriptRenderingTimeout = 1;
            this.RequiresCookies = false;
            // Threads default to the processor count capped at 5: eight cores give 5, four cores
            // give 4.
            this.MaximumNumberThreads = Environment.ProcessorCount;
            if (this.MaximumNumberThreads > 5)
                this.MaximumNumberThreads = 5;

            this.MaximumNumberUrlsPerSecond = 5;
            this.RedirectsToFollow = 5;
            this.HttpResponseTimeout = 10;
            this.BlockHubspotPlatform = true;
            this.BlockThirdPartyTrackingScripts = true;
            this.CrawlWebsite = true;
            this.DoSeoAudit = true;
            this.DoSecurity = true;
            this.DoTechnologies = true;
            this.DoCrawlDisallowedUrls = false;
            this.AuditNoindexedUrls = true;
            this.DoFollowInternalNofollowUrls = false;
            this.DoFollowExternalNofollowUrls = false;
            this.DontCrawlAlternateUrls = true; // default to only crawling canonical URLs
            this.DoResourceAnalysis = true;
            this.SampleCrawlMaximumCrawlDepth = 5;
            this.SampleCrawlMaximumPagesPerDepth = 50;
            this.DoDuplicateContent = true;
            this.DoReadability = true;
            this.DoImageAnalysis = true;
            this.DoCssAnalysis = true;
            this.DoJavaScriptAnalysis = true;
            this.DoPluginsAnalysis = true;
            this.DoVideoAnalysis = true;
            this.DoAudioAnalysis = true;
            this.DoFontAnalysis = true;
            this.DoIframeAnalysis = true;
            this.DoLinkAnalysis = true;
            this.DoExternalUrls = true;
            this.DoSubDomainUrls = true;
            this.ParseTables = true;
            // UserAgentString and CustomUserAgent start identical, as do BotUserAgentString and
            // CustomBotUserAgent, so each custom value differs only once something sets it.
            this.UserAgentString = string.Intern("Mozilla/5.0 (Windows NT 10.0; WOW64) AppleWebKit/537.36 (KHTML, like Gecko) Chrome/77.0.3835.0 Safari/537.36 (compatible; Dalrotix/1.1; +https://dalrotix.com)");
            this.BotUserAgentString = string.Intern("dalrotix");
            this.CustomUserAgent = string.Intern("Mozilla/5.0 (Windows NT 10.0; WOW64) AppleWebKit/537.36 (KHTML, like Gecko) Chrome/77.0.3835.0 Safari/537.36 (compatible; Dalrotix/1.1; +https://dalrotix.com)");
            this.CustomBotUserAgent = string.Intern("dalrotix");
            this.RespectRobotsDirectives = true;
            this.ExcludedUrlList = string.Empty;
            this.IncludeUrlList = string.Empty;
            this.IncludedParameters = string.Empty;
            this.CrawlParameters = true;

            // All collection properties start as empty lists, so callers can add to them without
            // null checks. DisplayContentSearchItems is left null until GetContentSearchItems
            // fills it.
            this.ContentExtractionSettings = new List<ContentScraperSettings>();
            this.CustomHeaders = new List<CustomHeader>();
            this.AcceptLanguages = new List<AcceptLanguage>();

            this.XmlSitemapFiles = new List<UrlSourceFile>();
            this.UrlListFiles = new List<UrlSourceFile>();
            this.ContentExtractionItems = new List<ContentExtractionItem>();
            this.ContentSearchItems = new List<ContentSearchItem>();

            // Replaces the empty value assigned earlier, so the default exclusion list is these
            // three newline-terminated patterns.
            this.ExcludedUrlList = "/*?*reply\n/*?*return\n/*?*comment\n";

            // Length thresholds come in short and long pairs: titles 40 and 60, meta descriptions
            // 110 and 170, and first headings 3 and 10.
            this.TitleTooShort = 40;
            this.TitleTooLong = 60;
            this.MetaDescriptionTooShort = 110;
            this.MetaDescriptionTooLong = 170;
            this.Header1TooShort = 3;
            this.Header1TooLong = 10;

            this.GoogleDays = 30;
            // The window ends yesterday. With GoogleDays at 30 and today as day 100, From is day
            // 69 and To is day 99, both at midnight taken from DateTime.Today. Changing GoogleDays
            // later does not move these dates.
            this.GoogleFromDate = DateTime.Today.AddDays(-(this.GoogleDays + 1));
            this.GoogleToDate = this.GoogleFromDate.AddDays(this.GoogleDays);

            this.GoogleAnalyticsSettings = new GoogleAnalyticsSettings();
            // The Google sub-settings receive the current day count and URL limits, so they start
            // consistent with the fields above.
            this.GoogleAnalyticsSettings.Days = this.GoogleDays;
            this.GoogleAnalyticsSettings.UrlLimit = this.GoogleAnalyticsUrlLimit;

            this.GoogleSearchConsoleSettings = new GoogleSearchConsoleSettings();
            this.GoogleSearchConsoleSettings.Days = this.GoogleDays;
            this.GoogleSearchConsoleSettings.UrlLimit = this.GoogleSearchConsoleUrlLimit;

            this.GoogleSheetsSettings = new GoogleSheetsSettings();
        }

        public bool IsMobile { get; set; }
        public bool StagingSite { get; set; }
        public bool RewriteStagingCanonicalUrls { get; set; }

        public Int64 WebsiteAuditLogId { get; set; }
        public bool CrawlWebsite { get; set; }
        public bool CrawlSitemaps { get; set; }
        public bool CrawlUrlList { get; set; }
        public bool CrawlGoogleSearchConsole { get; set; }
        public bool CrawlGoogleAnalytics { get; set; }
        public bool DoDuplicateContent { get; set; }
        public bool DoReadability { get; set; }
        /// <summary>
        /// Nullable, unlike most switches. The constructor sets it to true and SyncSettings leaves
        /// it alone, so it is null only if something assigns null.
        /// </summary>
        public bool? ParseTables { get; set; }
        public bool DoFrontend { get; set; }
        public bool DoTechnologies { get; set; }
        public bool DoSpeedIndex { get; set; }
        public bool DoMissingChromeGoogleBotFeatureAudit { get; set; }
        public bool DoSecurity { get; set; }
        public bool DoAccessibility { get; set; }
        public bool DoSampleCrawl { get; set; }
        public bool DoLinkAnalysis { get; set; }
        public bool DoExternalUrls { get; set; }
        public bool DoSubDomainUrls { get; set; }
        /// <summary>
        /// Will all subdomains should be treated as Internal
        /// </summary>
        public bool TreatSubdomainsAsInternal { get; set; }
        public string InternalSubdomains { get; set; }
        public bool DoResourceAnalysis { get; set; }
        public bool DoImageAnalysis { get; set; }
        public bool DoCssAnalysis { get; set; }
        public bool DoJavaScriptAnalysis { get; set; }
        public bool DoPluginsAnalysis { get; set; }
        public bool DoVideoAnalysis { get; set; }
        public bool DoAudioAnalysis { get; set; }
        public bool DoIframeAnalysis { get; set; }
        public bool DoFontAnalysis { get; set; }
        public bool DoInternationalAnalysis { get; set; }
        public bool DoMobileAnalysis { get; set; }
        public bool DoAmpAnalysis { get; set; }
        public bool DoSeoAudit { get; set; }
        public bool EntireSiteIsAmp { get; set; }
        public bool DoSitemapAnalysis { get; set; }
        public bool DoSaveDisallowedUrls { get; set; }
        public bool DoKeywordsAnalysis { get; set; }
        public bool DoChromeUxReportAnalysis { get; set; }
        public bool DoCodeCoverageAnalysis { get; set; }
        public bool DoJavaScriptCoverageAnalysis { get; set; }
        public bool DoCssCoverageAnalysis { get; set; }
        public bool KeepJavaScriptQueryStringParams { get; set; }
        public bool KeepStyleSheetQueryStringParams { get; set; }
        public string Url { get; set; }
        public string Tld { get; set; }
        public string AcceptLanguage { get; set; }
        public bool AcceptsHeadRequests { get; set; }
        public int SampleCrawlMaximumCrawlDepth { get; set; }
        public int SampleCrawlMaximumPagesPerDepth { get; set; }
        public int JavaScriptRenderingTimeout { get; set; }
        public string BrandKeywordList { get; set; }
        public string ContentDomSelector { get; set; }
        public CrawlerType CrawlerType { get; set; }
        public WebsiteAuditType AuditType { get; set; }
        /// <summary>
        /// Older throttle fields. When either is non-zero, SyncSettings resets the newer throttle
        /// values to their defaults and then zeroes both of these.
        /// </summary>
        public int MaximumUrlsPerSecond { get; set; } // depreciated
        public int MaximumThreads { get; set; } // depreciated

        /// <summary>
        /// The constructor leaves this false; SyncSettings sets it to true when an older throttle
        /// field is non-zero.
        /// </summary>
        public bool LimitUrlsPerSecond { get; set; }
        public int MaximumNumberUrlsPerSecond { get; set; }
        public int MaximumNumberThreads { get; set; }
        public string VirtualRobotsTxt { get; set; }
        public int MaximumPagesToCrawl { get; set; }
        public int MaximumPageSizeInBytes { get; set; }
        public int MaximumCrawlDepth { get; set; }
        public string ExcludedUrlList { get; set; }
        public string IncludeUrlList { get; set; }
        public int ProxyPort { get; set; }
        public string ProxyHost { get; set; }
        public string ProxyUsername { get; set; }
        public string ProxyPassword { get; set; }
        public bool EnableHttpAuthentication { get; set; }
        public string HttpUsername { get; set; }
        public string HttpPassword { get; set; }
        public HttpAuthType HttpAuthType { get; set; }
        public bool RespectRobotsDirectives { get; set; }
        public string BotUserAgentString { get; set; }
        public string UserAgentString { get; set; }
        public string CustomUserAgent { get; set; }
        public string CustomBotUserAgent { get; set; }
        public bool CrawlPagesOutsideOfDirectory { get; set; }
        public bool RequiresCookies { get; set; }
        public int MaximumRetryCount { get; set; }
        public int MinimumRetryDelayInMilliseconds { get; set; }
        public int RedirectsToFollow { get; set; }
        public int HttpResponseTimeout { get; set; }
        public bool DoCrawlDisallowedUrls { get; set; }
        public bool AuditNoindexedUrls { get; set; }
        public bool DoFollowInternalNofollowUrls { get; set; }
        public bool DoFollowExternalNofollowUrls { get; set; }
        public bool DoSaveHtml { get; set; }
        public bool SaveHtmlUncompressed { get; set; }

        public bool DoScreenShots { get; set; }
        public bool AutoSelectScreenShot { get; set; }
        public bool DoDesktopScreenShot { get; set; }
        public bool DoMobileScreenShot { get; set; }

        public bool DoGoogleAnalytics { get; set; }
        public bool DoGoogleSearchConsole { get; set; }
        public bool CrawlParameters { get; set; }
        public bool CrawlImageSrcsets { get; set; }
        public bool DontCrawlCanonicalUrls { get; set; }
        public bool DontCrawlPaginationUrls { get; set; }
        public bool IgnoreNoindex { get; set; }
        public bool DontCrawlAlternateUrls { get; set; }
        public string IncludedParameters { get; set; }
        public string ExcludedGoogleParameters { get; set; }
        public DateTime GoogleFromDate { get; set; }
        public DateTime GoogleToDate { get; set; }
        public int GoogleDays { get; set; }
        public GoogleAnalyticsSettings GoogleAnalyticsSettings { get; set; }
        public GoogleSearchConsoleSettings GoogleSearchConsoleSettings { get; set; }
        public GoogleSheetsSettings GoogleSheetsSettings { get; set; }
        public List<AcceptLanguage> AcceptLanguages { get; set; }
        public List<CustomHeader> CustomHeaders { get; set; }
        public int TitleTooShort { get; set; }
        public int TitleTooLong { get; set; }
        public int MetaDescriptionTooShort { get; set; }
        public int MetaDescriptionTooLong { get; set; }
        public int Header1TooShort { get; set; }
        public int Header1TooLong { get; set; }
        public string XmlSitemapList { get; set; }
        public string CdnHosts { get; set; }
        public List<UrlSourceFile> XmlSitemapFiles { get; set; }
        public List<UrlSourceFile> UrlListFiles { get; set; }
        public List<ContentScraperSettings> ContentExtractionSettings { get; set; }
        /// <summary>
        /// Nullable tri-state flags; SyncSettings turns null into true, the same value the
        /// constructor sets.
        /// </summary>
        public bool? BlockThirdPartyTrackingScripts { get; set; }
        public bool? BlockHubspotPlatform { get; set; }
        public bool IsFormsAuthentication { get; set; }
        /// <summary>
        /// Have the relevant cookies been imported from past usage
        /// </summary>
        public bool HasFormsAuthenticationCookies { get; set; }
        /// <summary>
        /// When were the cookies last used
        /// </summary>
        public DateTime? FormsAuthenticationLastUsed { get; set; }
        public bool ExportAllReports { get; set; }
        public bool RewriteRemoveAllParameters { get; set; }
        public bool RewriteLowerCaseUris { get; set; }
        public string RewriteParametersToRemove { get; set; }
        public bool DoSchema { get; set; }
        public bool DoContentExtraction { get; set; }
        public List<ContentExtractionItem> ContentExtractionItems { get; set; }
        public List<ContentSearchItem> ContentSearchItems { get; set; }
        /// <summary>
        /// Cache of expanded search items built by GetContentSearchItems. It starts null and does
        /// not follow later changes to ContentSearchItems unless the list is rebuilt.
        /// </summary>
        public List<ContentSearchItem> DisplayContentSearchItems { get; set; }
        public bool DoContentSearch { get; set; }
        public bool SkipExports { get; set; }
        public bool SaveExportsPostAudit { get; set; }
        public string SelectedPostAuditSaveExportLocation { get; set; }
        public string PostAuditSaveExportLocation { get; set; }
        public bool SaveAuditProjectPostAudit { get; set; }
        public string SelectedPostAuditSaveProjectLocation { get; set; }
        public string PostAuditSaveProjectLocation { get; set; }
        public string IgnoredHints { get; set; }
        public string UnIgnoredHints { get; set; }
        /// <summary>
        /// Rebuilt from IgnoredHints on every read, as one trimmed id per '\n'-separated piece. For
        /// example, "a\r\n b \n" gives {"a", "b", ""}, where the empty id comes from the trailing
        /// newline. When IsNotNullOrEmpty reports false, the set is empty.
        /// </summary>
        public HashSet<string> IgnoredHintIds =>
            this.IgnoredHints.IsNotNullOrEmpty()
                ? new HashSet<string>(this.IgnoredHints?.Split('\n').Select((s) => s.Trim()))
                : new HashSet<string>();
        public NetworkSpeed NetworkSpeed { get; set; }
        public WaitUntilChromeNavigation WaitUntilNavigation { get; set; }
        public bool CheckConsoleMessages { get; set; }
        public bool EnableServiceWorkers { get; set; }
        public bool DoCrawlNoindexedUrls { get; set; }

        /// <summary>
        /// Normalises stored values in place and can run repeatedly. The first call zeroes the
        /// older throttle fields, so later calls stop at the early return, but the forced flags and
        /// the timeout rule still apply on each call.
        /// </summary>
        public void SyncSettings()
        {
            // Uses create = false, so a non-empty DisplayContentSearchItems is kept as it is and
            // only a null or empty one is rebuilt; the returned list is discarded.
            this.GetContentSearchItems();

            if (this.BlockThirdPartyTrackingScripts == null)
                this.BlockThirdPartyTrackingScripts = true;

            if (this.BlockHubspotPlatform == null)
                this.BlockHubspotPlatform = true;

            // Overwritten on every call, whatever value was stored.
            this.DoMobileScreenShot = true;
            this.DoCrawlNoindexedUrls = true;

            // Only the exact value 20 becomes 10; 19, 30 or any other timeout is kept.
            if (this.HttpResponseTimeout == 20)
                this.HttpResponseTimeout = 10;

            // When both older fields are zero, the newer throttle values stay as loaded and
            // LimitUrlsPerSecond is not touched.
            if (this.MaximumThreads == 0 && this.MaximumUrlsPerSecond == 0)
                return;

            // The older values are not carried over: a MaximumThreads of 3 still yields
            // min(ProcessorCount, 5) threads and 5 URLs per second here.
            this.LimitUrlsPerSecond = true;
            this.MaximumNumberThreads = Environment.ProcessorCount;
            if (this.MaximumNumberThreads > 5)
                this.MaximumNumberThreads = 5;

            this.MaximumNumberUrlsPerSecond = 5;

            // Zeroing the older fields makes the next call return early, so this reset runs once
            // for each non-zero pair that was loaded.
            this.MaximumThreads = 0;
            this.MaximumUrlsPerSecond = 0;
        }

        /// <summary>
        /// Returns the cached display list when it has entries and create is false. Otherwise it
        /// rebuilds the list from ContentSearchItems, turning each bulk item into one item per term
        /// and dropping repeats, then stores and returns the new list.
        /// </summary>
        public List<ContentSearchItem> GetContentSearchItems(bool create = false)
        {
            if (!create && this.DisplayContentSearchItems != null && this.DisplayContentSearchItems.Count > 0)
                return this.DisplayContentSearchItems;

            // split bulk items into multiple lines
            this.DisplayContentSearchItems = new List<ContentSearchItem>();

            if (this.ContentSearchItems == null)
                return this.DisplayContentSearchItems;

            // One key set covers both bulk terms and item names, compared case-sensitively by the
            // default string comparer. A bulk term "Shoes" is skipped after an item named "Shoes",
            // but "shoes" is kept.
            var keys = new HashSet<string>();

            foreach (var item in this.ContentSearchItems)
            {
                // A bulk item whose Terms is empty takes the else branch and is listed once under
                // its own Name.
                if (item.Bulk && item.Terms.IsNotNullOrEmpty())
                {
                    // Splits on each character of Environment.NewLine and drops empty pieces. On
                    // Windows "red\r\nblue" gives "red" and "blue", while where NewLine is "\n"
                    // the '\r' stays on "red". Terms are not trimmed, so " red" and "red" count as
                    // different.
                    foreach (var t in item.Terms.Split(Environment.NewLine.ToCharArray(), StringSplitOptions.RemoveEmptyEntries))
                    {
                        if (!keys.Contains(t))
                        {
                            keys.Add(t);

                            // Each term becomes a new item that copies the bulk item's search
                            // options, with Name and Term set to the term, so its Key and
                            // JoinAlias follow the term rather than the bulk item's Name.
                            DisplayContentSearchItems.Add(new ContentSearchItem
                            {
                                Advanced = item.Advanced,
                                Bulk = item.Bulk,
                                CssSelector = item.CssSelector,
                                IgnoreCase = item.IgnoreCase,
                                NegativeTerms = item.NegativeTerms,
                                NegativeTermsIgnoreCase = item.NegativeTermsIgnoreCase,
                                TermsIgnoreCase = item.TermsIgnoreCase,
                                TextOnly = item.TextOnly,
                                UrlPatternCount = item.UrlPatternCount,
                                UrlPatterns = item.UrlPatterns,
                                Name = t,
                                Term = t,
                                Terms = null
                            });
                        }
                    }
                }
                else if (!keys.Contains(item.Name))
                {
                    // Non-bulk items are added as the same instance, not a copy, so edits made
                    // through the display list change the entry in ContentSearchItems. A later
                    // item whose Name was already seen is skipped.
                    keys.Add(item.Name);
                    this.DisplayContentSearchItems.Add(item);
                }
            }

            return this.DisplayContentSearchItems;
        }
    }
}
