/*
 * Holds the email address a password reset is requested for.
 */
namespace Dalrotix.Common.Licensing.Models.Request
{
    public class PasswordResetRequest
    {
        public string Email { get; set; }
    }
}
