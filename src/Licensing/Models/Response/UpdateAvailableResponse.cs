/*
 * Reports the customer's version, the newer version, and whether an update exists or is forced.
 */
namespace Dalrotix.Common.Licensing.Models.Response
{
    public class UpdateAvailableResponse
    {
        public string CustomerVersion { get; set; }

        public string NewVersion { get; set; }

        public bool UpdateAvailable { get; set; }

        public bool ForceUpdate { get; set; }
    }
}
