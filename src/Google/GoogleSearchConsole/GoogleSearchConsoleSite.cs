/*
 * Pairs a Search Console site URL with a permission level string.
 */
namespace Dalrotix.Common.Google.GoogleSearchConsole
{
    public class GoogleSearchConsoleSite
    {
        public string SiteUrl { get; set; }

        public string PermissionLevel { get; set; }
    }
}
