/*
 * Records that the user finished a tutorial by saving a flag to the remote user settings through
 * the settings manager, once for the dashboard and once for the ride.
 */
using Sydenor.Backend.User;
using Sydenor.Backend.User.Settings;

namespace Sydenor.Backend.Onboarding
{
    /// <summary>
    /// Stores the finished tutorials as one-time flags of the remote user settings.
    /// </summary>
    public class OnboardingManger : IOnboardingManager, IOnboardingManger
    {
        private readonly IUserSettingsManager userSettingsManager;

        public OnboardingManger(IUserSettingsManager userSettingsManager)
        {
            this.userSettingsManager = userSettingsManager;
        }

        public void SaveDashboardTutorialCompleted() =>
            userSettingsManager.SaveRemoteSettings(s => s.NewUserDashboardTutorialCompleted = true);

        public void SaveRideTutorialCompleted() =>
            userSettingsManager.SaveRemoteSettings(s => s.OneTimeFlags[UserSettingsOneTimeFlags.RideTutorialCompleted] = true);
    }
}
