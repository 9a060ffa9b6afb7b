/*
 * Base for the license check requests, carrying user, license, audit log and import ids, a URL
 * count, a status and hint statistics; IsValid accepts every instance.
 */
namespace Dalrotix.Common.Licensing.Models.Request
{
    public class LicensedReportRequest
    {
        public int UserId { get; set; }

        public int SubscriptionLicenseId { get; set; }

        public long WebsiteAuditLogId { get; set; }

        public int Urls { get; set; }

        public long ImportId { get; set; }

        public string Status { get; set; }

        public string HintStatistics { get; set; }

        public bool IsValid()
        {
            return true;
        }
    }
}
