/*
 * Contract for how outgoing HTTP requests are made: connection limit, redirects, timeout, cookies,
 * decompression, authentication, proxy and accept-language settings, plus extra headers. It
 * declares only read-write properties and no behaviour.
 */
using System.Collections.Generic;

namespace Dalrotix.Common.Configuration
{
    public interface IWebRequesterConfig
    {
        int HttpServicePointConnectionLimit { get; set; }
        bool IsHttpRequestAutoRedirectsEnabled { get; set; }
        string UserAgentString { get; set; }
        int HttpRequestMaxAutoRedirects { get; set; }
        int HttpRequestTimeoutInSeconds { get; set; }
        bool EnableCookies { get; set; }
        bool IsHttpAuthenticationEnabled { get; set; }
        string HttpUsername { get; set; }
        string HttpPassword { get; set; }
        HttpAuthType HttpAuthType { get; set; }
        bool IsHttpRequestAutomaticDecompressionEnabled { get; set; }
        string ProxyHost { get; set; }
        int ProxyPort { get; set; }
        string ProxyUsername { get; set; }
        string ProxyPassword { get; set; }
        string AcceptLanguage { get; set; }
        /// <summary>
        /// Each entry is a CustomHeader name-value pair, whereas AcceptLanguage above is a single
        /// string rather than the AcceptLanguage class.
        /// </summary>
        List<CustomHeader> CustomHeaders { get; set; }
    }
}
