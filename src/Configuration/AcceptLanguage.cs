/*
 * Plain holder pairing a language code and language name with a URL pattern; all three are
 * settable strings that start null.
 */
using Dalrotix.Common.Extensions;

namespace Dalrotix.Common.Configuration
{
    public class AcceptLanguage
    {
        public string Code { get; set; }
        public string Language { get; set; }
        public string UrlPattern { get; set; }
    }
}
