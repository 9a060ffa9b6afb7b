/*
 * Defines the settings contract for a website audit, along with small enums for network speed,
 * navigation wait point, audit type, license status and type, log level, and scraper location and
 * type. None of it has behaviour. The interface only fixes property shapes and two Init overloads.
 * It also extends two other configuration interfaces, so any implementation must provide their
 * members as well as the ones listed here.
 */
namespace Dalrotix.Common.Configuration
{
    using Google.GoogleAnalytics;
    using Google.GoogleSearchConsole;
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// An implementation must supply every member of both base interfaces as well as the properties
    /// below, so adding a member here breaks every implementer until it is added there too.
    /// </summary>
    public interface IWebsiteAuditorConfiguration : IHyperLinkParserConfiguration, IWebRequesterConfig
    {
        long WebsiteAuditLogId { get; set; }
        string Url { get; set; }
        string RootDomainUrl { get; set; }
        Uri Uri { get; set; }
        string Tld { get; set; }
        CrawlerType CrawlerType { get; set; }
        /// <summary>
        /// Because Standard is the first member of WebsiteAuditType, an unset or default value of
        /// this property reads as Standard.
        /// </summary>
        WebsiteAuditType AuditType { get; set; }
        string VirtualRobotsTxt { get; set; }
        bool DoSampleCrawl { get; set; }
        int SampleCrawlMaximumCrawlDepth { get; set; }
        int SampleCrawlMaximumPagesPerDepth { get; set; }
        bool ShouldCrawlParameters { get; set; }
        bool ShouldCrawlSrcsets { get; set; }
        string IncludedParameters { get; set; }
        bool ShouldCrawlPagesOutsideOfDirectory { get; set; }
        bool LimitUrlsPerSecond { get; set; }
        int MaxConcurrentThreadCount { get; set; }
        int MaxUrlsPerSecondCount { get; set; }
        int MaxPagesToCrawl { get; set; }
        int MaxPagesToCrawlPerDomain { get; set; }
        int MaxPageSizeInBytes { get; set; }
        int MaxRobotsDotTextCrawlDelayInSeconds { get; set; }
        int CrawlTimeoutSeconds { get; set; }
        string DownloadableContentTypes { get; set; }
        int MaxLinksToProcess { get; set; }
        int MaxCrawlDepth { get; set; }
        int MaxRetryCount { get; set; }
        int MinRetryDelayInMilliseconds { get; set; }
        string ExcludedUrls { get; set; }
        string IncludeUrls { get; set; }
        bool AcceptsHeadRequests { get; set; }
        /// <summary>
        /// Any code that reads or writes this property gets a compiler warning from the Obsolete
        /// attribute, but the member is still part of the contract, so implementers must keep it.
        /// </summary>
        [Obsolete]
        bool ShouldCrawlXmlSitemaps { get; set; }
        string XmlSitemaps { get; set; }
        bool IsFormsAuthenticationEnabled { get; set; }
        bool IgnoreRobotsDotTextIfRootDisallowed { get; set; }
        string RobotsDotTextUserAgentString { get; set; }
        int MinCrawlDelayPerDomainMilliSeconds { get; set; }
        bool SaveDisallowedUrls { get; set; }
        bool LinkAnalysis { get; set; }
        bool ExternalUrls { get; set; }
        bool SubDomainUrls { get; set; }
        bool SubdomainsTreatedAsInternal { get; set; }
        string InternalSubdomains { get; set; }
        /// <summary>
        /// Only a getter is declared, so code holding this interface cannot replace the list
        /// itself, unlike the settable InternalSubdomains string above it.
        /// </summary>
        List<string> InternalSubdomainsList { get; }

        ContentExtractionOption ContentExtractionOption { get; set; }

        /// <summary>
        /// When analysing content, if we are extracting via CSS selector, this is the
        /// selector that will be used.
        /// </summary>
        string ContentAreaDomSelector { get; set; }

        /// <summary>
        /// Whether we should save the raw source HTML when we get it.
        /// </summary>
        bool SaveHtml { get; set; }

        int GoogleDays { get; set; }
        GoogleAnalyticsSettings GoogleAnalyticsSettings { get; set; }
        GoogleSearchConsoleSettings GoogleSearchConsoleSettings { get; set; }
        List<AcceptLanguage> AcceptLanguages { get; set; }

        string BrandKeywords { get; set; }

        bool DoKeywords { get; set; }
        bool DoFrontEndAudit { get; set; }

        /// <summary>
        /// The number of URLs to sample when doing a Web Vitals audit
        /// </summary>
        int WebVitalsSample { get; set; }

        bool DoChromeUxReport { get; set; }
        bool DoMobileAudit { get; set; }
        bool DoStructuredData { get; set; }
        bool DoContentExtraction { get; set; }
        bool DoContentSearch { get; set; }
        bool DoTechnologiesAudit { get; set; }
        bool DoCodeCoverageAudit { get; set; }
        bool DoCssCoverageAudit { get; set; }
        bool DoJavaScriptCoverageAudit { get; set; }
        bool DoGoogleAnalyticsAudit { get; set; }
        bool DoGoogleSearchConsoleAudit { get; set; }
        bool DoDuplicateContent { get; set; }
        bool DoSeoAudit { get; set; }
        bool DoParseTables { get; set; }
        bool DoReadability { get; set; }
        bool DoSecurityAudit { get; set; }
        bool DoAccessibilityAudit { get; set; }
        bool CrawlWebsite { get; set; }
        bool CrawlSitemaps { get; set; }
        bool CrawlUrlList { get; set; }
        bool CrawlGoogleSearchConsole { get; set; }
        bool CrawlGoogleAnalytics { get; set; }

        List<UrlSourceFile> XmlSitemapFiles { get; set; }
        List<UrlSourceFile> UrlListFiles { get; set; }

        string CdnHosts { get; set; }
        bool BlockThirdPartyTrackingScripts { get; set; }
        bool BlockHubspot { get; set; }
        bool EntireSiteIsAmp { get; set; }
        List<ContentExtractionItem> ContentExtractionItems { get; set; }
        List<ContentSearchItem> ContentSearchItems { get; set; }

        string IgnoredHints { get; set; }
        string UnIgnoredHints { get; set; }


        bool IsMobile { get; set; }

        ChromeSettings ChromeSettings { get; set; }
        PerformanceBudget PerformanceBudget { get; set; }

        /// <summary>
        /// The interface only declares the two Init overloads. What each one does, and whether one
        /// must be called before the properties are read, is decided by the implementing class.
        /// </summary>
        void Init();
        void Init(string url);
    }

    /// <summary>
    /// Network is the first member, so it has the value 0 and is what an uninitialised NetworkSpeed
    /// holds.
    /// </summary>
    public enum NetworkSpeed
    {
        Network,
        RegularGPRS,
        Regular2G,
        Good2G,
        Regular3G,
        Good3G,
        Regular4G,
        RegularDSL,
        RegularWiFi,
        LightHouse,
    }

    public enum WaitUntilChromeNavigation
    {
        Load,
        DOMContentLoaded,
        Networkidle0,
        Networkidle2,
    }

    /// <summary>
    /// The members have the implicit values 0 to 3 in the order listed, so inserting a member in
    /// the middle renumbers every member after it.
    /// </summary>
    public enum WebsiteAuditType
    {
        Standard,
        Sample,
        Data,
        Extraction
    }
}

namespace Dalrotix.Common.Licensing
{
    /// <summary>
    /// None is 0 and therefore the default, so a status that was never set reads as None rather
    /// than Assigned or Activated.
    /// </summary>
    public enum LicenseStatus
    {
        None,
        Assigned,
        Activated
    }

    /// <summary>
    /// Free through Server take the implicit values 0 to 11, and the later members carry explicit
    /// numbers. For example, OldTrials1 is 99 and Team is 9345867, one above Ninja. Adding a member
    /// before Server renumbers the members after it, but the explicitly numbered members keep their
    /// values.
    /// </summary>
    public enum LicenseType
    {
        Free,
        Trial,
        Solo,
        Pro,
        Enterprise,
        Friend,
        Affiliate,
        Beta,
        SEN,
        SEMrush,
        Lite,
        Server,
        OldTrials1 = 99,
        OldTrials2 = 100,
        OldTrials3 = 101,
        Ninja = 9345866,
        Team = 9345867,
    }
}

namespace Dalrotix.Common.Logging
{
    using Serilog.Events;
    using System;

    /// <summary>
    /// This is declared in the same namespace that imports Serilog.Events, and a type declared in
    /// the namespace takes precedence over one imported by a using directive, so LogEventLevel here
    /// means this enum. Its members run from 0 to 5 in the same order as Serilog's levels.
    /// </summary>
    public enum LogEventLevel
    {
        Verbose,
        Debug,
        Information,
        Warning,
        Error,
        Fatal
    }
}

namespace Dalrotix.Common.Scraper
{
    /// <summary>
    /// Html is 0, so it is the default location.
    /// </summary>
    public enum ContentScraperLocation
    {
        Html, 
        Text,
        Attribute,
    }

    /// <summary>
    /// None is 0, so a scraper type that was never set reads as None rather than any of the
    /// matching kinds.
    /// </summary>
    public enum ContentScraperType
    {
        None, 
        Css, 
        XPath, 
        Regex
    }
}
