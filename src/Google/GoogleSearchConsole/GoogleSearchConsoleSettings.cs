/*
 * Collects the options for a Search Console query: account, site, country, device, day count, URL
 * limit and date range.
 */
using System;
using Dalrotix.Common.GeoLocation;

namespace Dalrotix.Common.Google.GoogleSearchConsole
{
    public class GoogleSearchConsoleSettings
    {
        public int GoogleAccountId { get; set; }

        public string SiteUrl { get; set; }

        public Country Country { get; set; }

        public string Device { get; set; }

        public int Days { get; set; }

        public int UrlLimit { get; set; }

        public DateTime FromDate { get; set; }

        public DateTime ToDate { get; set; }

        /// <summary>
        /// Country starts as an empty object rather than null, with Name and Code null, and Days as
        /// 30; Device stays null.
        /// </summary>
        public GoogleSearchConsoleSettings()
        {
            Country = new Country();
            Days = 30;
        }
    }
}
