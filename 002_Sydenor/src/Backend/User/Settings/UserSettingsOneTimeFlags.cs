/*
 * String identifiers for one-time UI flags, such as help already shown or tutorials completed.
 * Renaming a constant leaves its stored text unchanged, while editing the text produces a
 * different identifier.
 */
namespace Sydenor.Backend.User.Settings
{
    public static class UserSettingsOneTimeFlags
    {
        public const string RideSettingsHelpDisplayed = "ride-settings-help";
        public const string IgnoreUserGeneratedContentWarning = "user-generated-content-warning";
        public const string CompAppConnected = "compapp-connected";
        public const string NewUserDashboardTutorialCompleted = "new-user-dashboard-tutorial-completed";
        public const string RideTutorialCompleted = "ride-tutorial-completed";
        public const string LongTermChallengeExplanationDisplayed = "long-term-challenge-explanation-displayed";
        public const string PacePartnersDiscovered = "pace-partners-discovered";
        public const string PacePartnersInRideEditDiscovered = "pace-partners-in-ride-discovered";
    }
}
