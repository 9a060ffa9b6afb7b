/*
 * Adds nothing to LicensedReportRequest; only the type name differs.
 */
namespace Dalrotix.Common.Licensing.Models.Request
{
    public class CheckSubscriptionLicenseRequest : LicensedReportRequest
    {
    }
}
