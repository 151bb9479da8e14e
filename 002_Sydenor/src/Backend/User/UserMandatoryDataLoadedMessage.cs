/*
 * Reports, as a single flag, whether the user's mandatory data loaded successfully.
 */
namespace Sydenor.Backend.User
{
    public class UserMandatoryDataLoadedMessage
    {
        public bool Success { get; }

        public UserMandatoryDataLoadedMessage(bool success)
        {
            Success = success;
        }
    }
}
