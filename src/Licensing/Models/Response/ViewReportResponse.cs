/*
 * Defaults to refusal: CanViewReport starts false and UpgradeRequired true until the caller sets
 * them.
 */
namespace Dalrotix.Common.Licensing.Models.Response
{
    public class ViewReportResponse
    {
        public bool CanViewReport { get; set; }

        public bool UpgradeRequired { get; set; }

        public string Error { get; set; }

        public ViewReportResponse()
        {
            UpgradeRequired = true;
        }
    }
}
