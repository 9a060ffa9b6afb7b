/*
 * Binds a user, a subscription license and a machine through get-only values set once in the
 * constructor, and checks that each is present.
 */
namespace Dalrotix.Common.Licensing.Models.Request
{
    public class AccountSubscriptionLicenseRequest
    {
        public int UserId { get; }

        public int SubscriptionLicenseId { get; }

        public string MachineId { get; }

        public string MachineName { get; }

        public AccountSubscriptionLicenseRequest(int userId, int subscriptionLicenseId, string machineId, string machineName)
        {
            UserId = userId;
            SubscriptionLicenseId = subscriptionLicenseId;
            MachineId = machineId;
            MachineName = machineName;
        }

        /// <summary>
        /// Zero rejects either id but negative ids pass; both machine strings must be non-null and
        /// non-empty, so a missing name fails even when the machine id is valid.
        /// </summary>
        public bool IsValid()
        {
            if (UserId == 0)
            {
                return false;
            }

            if (SubscriptionLicenseId == 0)
            {
                return false;
            }

            if (string.IsNullOrEmpty(MachineName))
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
