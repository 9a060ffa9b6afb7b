/*
 * Records one URL source file by id, path and name, together with its URL count, an error text and
 * a start URL.
 */
namespace Dalrotix.Common.Configuration
{
    public class UrlSourceFile
    {
        public UrlSourceFile()
        {
            // Starting at -1 rather than 0 lets callers tell a count that was never set from a
            // file that held no URLs.
            Urls = -1;
        }

        public long Id { get; set; }
        public string FilePath { get; set; }
        public string FileName { get; set; }
        public int Urls { get; set; }
        public string Error { get; set; }
        public string StartUrl { get; set; }
    }
}
