/*
 * Wraps the single URL sent with a registered root domain request.
 */
namespace Dalrotix.Common.Licensing.Models.Request
{
    public class RegisteredRootDomainRequest
    {
        public string Url { get; set; }
    }
}
