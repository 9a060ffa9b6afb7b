/*
 * Carries a user id, license id and version string for an update check.
 */
namespace Dalrotix.Common.Licensing.Models.Request
{
    public class UpdateAvailableRequest
    {
        public int UserId { get; set; }

        public int SubscriptionLicenseId { get; set; }

        public string Version { get; set; }
    }
}
