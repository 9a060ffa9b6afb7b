/*
 * Returns one error message, fixed when the response is constructed.
 */
namespace Dalrotix.Common.Licensing.Models.Response
{
    public class ErrorResponse
    {
        public string Error { get; }

        public ErrorResponse(string error)
        {
            Error = error;
        }
    }
}
