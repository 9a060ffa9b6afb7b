/*
 * Binds a user to a machine through values fixed at construction, with a check that none is
 * missing.
 */
namespace Dalrotix.Common.Licensing.Models.Request
{
    public class AccountMachineRequest
    {
        public int UserId { get; }

        public string MachineId { get; }

        public string MachineName { get; }

        public AccountMachineRequest(int userId, string machineId, string machineName)
        {
            UserId = userId;
            MachineId = machineId;
            MachineName = machineName;
        }

        /// <summary>
        /// Only 0 rejects the user id, so negative ids pass; both machine strings must be non-null
        /// and non-empty.
        /// </summary>
        public bool IsValid()
        {
            if (UserId == 0)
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
