/*
 * An immutable message describing an avatar setup change: the new and initial setups, plus a
 * saving status of started, failed, skipped or done.
 */
using Sydenor.Backend.Avatar.Model;

namespace Sydenor.UI.UserProfile.AvatarSetup
{
    public class UserAvatarSetupChangedMessage
    {
        public UserAvatarSetupChangedMessage(UserAvatarSetup newAvatarSetup, UserAvatarSetup initialAvatarSetup, Status savingStatus)
        {
            NewAvatarSetup = newAvatarSetup;
            InitialAvatarSetup = initialAvatarSetup;
            SavingStatus = savingStatus;
        }
        public enum Status
        {
            Started,
            Failed,
            Skipped,
            Done
        }

        public UserAvatarSetup NewAvatarSetup { get; }
        public UserAvatarSetup InitialAvatarSetup { get; }
        public Status SavingStatus { get; }
    }
}
