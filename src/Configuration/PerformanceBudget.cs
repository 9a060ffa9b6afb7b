/*
 * Holds integer budget limits for page timing and layout metrics and for amounts per resource
 * type. Each limit has a built-in default, such as 2000 for FirstContentfulPaint and 1800 for
 * Total. First-party hosts are kept both as a list and as a text field, and nothing here keeps the
 * two in step.
 */
using System.Collections.Generic;
using Dalrotix.Common.Extensions;

namespace Dalrotix.Common.Configuration
{
    public class PerformanceBudget
    {
        public int FirstContentfulPaint { get; set; } = 2000;
        public int TimeToInteractive { get; set; } = 3785;
        public int TotalBlockingTime { get; set; } = 300;

        public int LargestContentfulPaint { get; set; } = 2500;
        public int CumulativeLayoutShift { get; set; } = 10;
        public int MaxPotentialFirstInputDelay { get; set; } = 130;

        public int Document { get; set; } = 30;
        public int Font { get; set; } = 120;
        public int Image { get; set; } = 1000;
        public int Media { get; set; } = 2000;
        public int Other { get; set; } = 1;
        public int Script { get; set; } = 400;
        public int Stylesheet { get; set; } = 70;
        public int ThirdParty { get; set; } = 100;
        public int Total { get; set; } = 1800;
        public List<string> FirstPartyHostNames { get; set; }
        public string FirstPartyHostNamesText { get; set; }

        public PerformanceBudget()
        {
            // Only the list is created here, so after construction FirstPartyHostNames is an empty
            // list while FirstPartyHostNamesText is still null.
            this.FirstPartyHostNames = new List<string>();
        }

        public void SetUpDesktop()
        {
        }

        public void SetUpMobile()
        {
        }
    }
}
