/*
 * Shape of the user data store; both fields start null, and the manager leaves null fields out
 * when it serializes updates.
 */
using Sydenor.Backend.User.Settings;

namespace Sydenor.Backend.CloudSave.Model
{
    public class CloudSaveData
    {
        public UserSettingsDataRemote UserSettings { get; set; } = null;

        public string GlobalChallengePreviousStagePopupId { get; set; } = null;
    }
}
