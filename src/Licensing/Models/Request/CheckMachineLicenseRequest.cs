/*
 * Extends the report request with a queued count and three decimal timing figures.
 */
namespace Dalrotix.Common.Licensing.Models.Request
{
    public class CheckMachineLicenseRequest : LicensedReportRequest
    {
        public int Queued { get; set; }

        public decimal ResponseTime { get; set; }

        public decimal DownloadTime { get; set; }

        public decimal ParseTime { get; set; }
    }
}
