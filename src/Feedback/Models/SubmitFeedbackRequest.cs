/*
 * Carries a feedback message tied to a user and machine, and checks that the text fields a
 * submission needs are present.
 */
namespace Dalrotix.Common.Feedback.Models
{
    public class SubmitFeedbackRequest
    {
        public int UserId { get; set; }

        public string MachineId { get; set; }

        public string Title { get; set; }

        public string Message { get; set; }

        /// <summary>
        /// UserId is not checked, so 0 passes; each string fails on null or empty only, so
        /// whitespace passes.
        /// </summary>
        public bool IsValid()
        {
            if (string.IsNullOrEmpty(MachineId))
            {
                return false;
            }

            if (string.IsNullOrEmpty(Title))
            {
                return false;
            }

            if (string.IsNullOrEmpty(Message))
            {
                return false;
            }

            return true;
        }
    }
}
