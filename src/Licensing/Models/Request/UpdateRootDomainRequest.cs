/*
 * Requests a change of a license's root domain for a user and machine.
 */
namespace Dalrotix.Common.Licensing.Models.Request
{
    public class UpdateRootDomainRequest
    {
        public int UserId { get; set; }

        public int SubscriptionLicenseId { get; set; }

        public string RootDomain { get; set; }

        public string MachineId { get; set; }

        /// <summary>
        /// SubscriptionLicenseId is not checked, so 0 passes; a user id of 0, or an empty domain or
        /// machine id, fails.
        /// </summary>
        public bool IsValid()
        {
            if (UserId == 0)
            {
                return false;
            }

            if (string.IsNullOrEmpty(RootDomain))
            {
                return false;
            }

            if (string.IsNullOrEmpty(MachineId))
            {
                return false;
            }

            return true;
        }
    }
}
