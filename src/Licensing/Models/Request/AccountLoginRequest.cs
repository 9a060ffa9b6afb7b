/*
 * Carries login credentials plus the machine's id and name, and checks that all four are supplied.
 */
namespace Dalrotix.Common.Licensing.Models.Request
{
    public class AccountLoginRequest
    {
        public string Email { get; set; }

        public string Password { get; set; }

        public string MachineId { get; set; }

        public string MachineName { get; set; }

        /// <summary>
        /// Each field is tested with IsNullOrEmpty, so whitespace-only values pass; the first empty
        /// field ends the check with false.
        /// </summary>
        public bool IsValid()
        {
            if (string.IsNullOrEmpty(Email))
            {
                return false;
            }

            if (string.IsNullOrEmpty(Password))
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
