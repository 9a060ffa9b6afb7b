/*
 * Describes one value to pull from crawled pages: where to look, what to read, an optional regex,
 * and how to reduce and format the matches. Key joins these settings into one pipe-separated
 * string and KeyHash hashes it, so items with equal Key values share a hash.
 */
using Dalrotix.Common.Extensions;

namespace Dalrotix.Common.Configuration
{
    public class ContentExtractionItem
    {
        public string Name { get; set; } = string.Empty;
        public ContentExtractionMode Mode { get; set; }
        public string Path { get; set; } = string.Empty;
        public ContentExtractionDataType Data { get; set; }
        public string AttributeName { get; set; } = string.Empty;
        public string RegexPattern { get; set; } = string.Empty;
        public int RegexGroup { get; set; } = 1;
        /// <summary>
        /// Keep this non-null, because Key reads UrlPaths.Length, which throws on null.
        /// </summary>
        public string UrlPaths { get; set; } = string.Empty;
        public string ExampleUrl { get; set; } = string.Empty;
        public int KeyHash => this.Key.GetHashCode();
        public bool RegexIgnoreCase { get; set; }
        public ContentExtractionOperation Operation { get; set; }
        public ContentExtractionFormat Format { get; set; }

        public string Key
        {
            // Only the length of UrlPaths enters the key, so items whose UrlPaths texts differ but
            // have equal length get the same Key; enums and bools print by name. For example, Name
            // "price", Path ".p" and everything else at its default gives
            // "price|CssPath|.p|Text|0|First||Text||False|1".
            get { return $"{Name}|{Mode}|{Path}|{Data}|{UrlPaths.Length}|{Operation}|{AttributeName}|{Format}|{RegexPattern}|{RegexIgnoreCase}|{RegexGroup}"; }
        }
    }
}
