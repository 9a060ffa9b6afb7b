/*
 * Describes one text search run against pages. It holds either a single Term or, when Bulk is set,
 * a newline-separated Terms list that WebsiteAuditCrawlSettings expands into one item per term.
 * Key, KeyHash and JoinAlias derive an identifier from part of the settings, and DisplayName
 * returns an HTML-encoded Name.
 */
using System;
using Dalrotix.Common.Extensions;

namespace Dalrotix.Common.Configuration
{
    public class ContentSearchItem
    {
        public bool Advanced { get; set; } = true;
        public string Name { get; set; } = string.Empty;
        public string Term { get; set; } = string.Empty;
        public string Terms { get; set; } = string.Empty;
        public bool Bulk { get; set; }
        public bool IgnoreCase { get; set; }
        public bool TermsIgnoreCase { get; set; }
        public string NegativeTerms { get; set; } = string.Empty;
        public bool NegativeTermsIgnoreCase { get; set; }
        public bool TextOnly { get; set; } = true;
        public string CssSelector { get; set; } = string.Empty;
        public string UrlPatterns { get; set; } = string.Empty;
        public int UrlPatternCount { get; set; }

        public string Key
        {
            get
            {
                // Term, Terms, the negative terms and the case flags are left out, and UrlPatterns
                // counts only by length, so items that differ only in those values share a Key.
                return $"{Name.RemoveSpecialCharactersFromUnicodeText()}|{Advanced}|{TextOnly}|{CssSelector}|{UrlPatterns.Length}";
            }
        }

        public int KeyHash => this.Key.GetHashCode();

        public string JoinAlias()
        {
            // Replacing the minus sign keeps the alias to digits only. A hash of -12345 becomes
            // "012345", which no positive hash can produce, because int.ToString never writes a
            // leading zero.
            return this.KeyHash.ToString().Replace("-", "0");
        }

        public string DisplayName()
        {
            // Encodes Name for HTML before display, so a name such as a<b becomes a&lt;b.
            return System.Web.HttpUtility.HtmlEncode(Name);
        }
    }
}
