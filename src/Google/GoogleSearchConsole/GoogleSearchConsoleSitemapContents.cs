/*
 * Holds a type with its submitted and indexed counts, read from lowercase JSON names through
 * Newtonsoft.Json attributes.
 */
using Newtonsoft.Json;

namespace Dalrotix.Common.Google.GoogleSearchConsole
{
    public class GoogleSearchConsoleSitemapContents
    {
        [JsonProperty("type")]
        public string Type { get; set; }
        [JsonProperty("submitted")]
        public long Submitted { get; set; }
        [JsonProperty("indexed")]
        public long Indexed { get; set; }
    }
}
