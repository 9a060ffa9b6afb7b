/*
 * Plain bag of browser rendering options with public setters and no behaviour. Only DeviceName and
 * EnableShadowDom start with non-default values, so every other member begins at zero, false or
 * null.
 */
namespace Dalrotix.Common.Configuration
{
    public class ChromeSettings
    {
        public int RenderTimeout { get; set; }
        public WaitUntilChromeNavigation WaitUntilNavigation { get; set; }
        public bool EmulateDevice { get; set; }
        public double CPUThrottlingRate { get; set; }
        public string DeviceName { get; set; } = "IPhoneX";
        public bool EnableShadowDom { get; set; } = true;
        public NetworkSpeed NetworkSpeed { get; set; }
        public bool CheckConsoleMessages { get; set; }
        /// <summary>
        /// Starts null, so code that reads BlockedUrls has to handle a missing array.
        /// </summary>
        public string[] BlockedUrls { get; set; }
        public bool LoadBrowserResources { get; set; }
        public bool DoScreenCapture { get; set; }
        public bool DoDesktopScreenCapture { get; set; }
        public bool DoMobileScreenCapture { get; set; }
        public bool EnableServiceWorkers { get; set; }
    }
}
