/*
 * Same fields as LicensedReportRequest, under a separate type name.
 */
namespace Dalrotix.Common.Licensing.Models.Request
{
    public class CheckUserLicenseRequest : LicensedReportRequest
    {
    }
}
