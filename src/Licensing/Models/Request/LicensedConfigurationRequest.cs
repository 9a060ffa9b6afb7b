/*
 * Carries settings and pre-audit strings for a user, subscription and machine, with an optional
 * three-part version assembled on read.
 */
namespace Dalrotix.Common.Licensing.Models.Request
{
    public class LicensedConfigurationRequest
    {
        public int? UserId { get; set; }

        public int? SubscriptionId { get; set; }

        public string MachineId { get; set; }

        public string Settings { get; set; }

        public string PreAudit { get; set; }

        public int? VersionMajor { get; set; }

        public int? VersionMinor { get; set; }

        public int? VersionBuild { get; set; }

        /// <summary>
        /// Built only when all three parts are set, for example 2, 5 and 17 give "2.5.17"; if any
        /// part is null the result is null.
        /// </summary>
        public string Version
        {
            get
            {
                if (VersionMajor.HasValue && VersionMinor.HasValue && VersionBuild.HasValue)
                {
                    return $"{VersionMajor}.{VersionMinor}.{VersionBuild}";
                }

                return null;
            }
        }

        public LicensedConfigurationRequest()
        {
        }

        /// <summary>
        /// SubscriptionId takes the license's own Id, not its SubscriptionId; a null license throws
        /// NullReferenceException, and the parameterless constructor leaves every property null.
        /// </summary>
        public LicensedConfigurationRequest(SubscriptionLicense license)
        {
            UserId = license.AssignedUserId;
            SubscriptionId = license.Id;
            MachineId = license.MachineId;
        }

        /// <summary>
        /// Both ids fail when null or 0; Settings, PreAudit and the version parts are not checked.
        /// </summary>
        public bool IsValid()
        {
            if (!UserId.HasValue || UserId.Value == 0)
            {
                return false;
            }

            if (!SubscriptionId.HasValue || SubscriptionId.Value == 0)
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
