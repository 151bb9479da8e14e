/*
 * Shows the long-term challenge explanation screen at most once per user. It does this by
 * checking, then setting, a one-time flag kept in the remote user settings. The settings manager
 * is resolved in Awake, so TryShowExplanation must not be called before Awake has run.
 */
using Caliburn.Micro;
using Sydenor.Backend.LongTermChallenge.Model;
using Sydenor.Backend.User;
using Sydenor.UI.UIToolkit;
using PeldaRia.UI.Controller;

namespace Sydenor.UI.LongTermChallenge.Tiles
{
    public class LongTermChallengeTileControlComponent : ViewController
    {
        private const string ExplanationDisplayedFlag = "long-term-challenge-explanation-displayed";

        private IUserSettingsManager userSettingsManager;

        protected override void Awake()
        {
            base.Awake();
            userSettingsManager = IoC.Get<IUserSettingsManager>();
        }

        public void TryShowExplanation(string title, string description, LongTermChallengeStageRewardAvatarPartData reward)
        {
            // TryGetValue leaves alreadyShown false when the flag is missing, so the first call
            // for a user goes on to show the screen.
            userSettingsManager.GetRemoteSettings().OneTimeFlags.TryGetValue(
                ExplanationDisplayedFlag,
                out bool alreadyShown);

            if (alreadyShown)
            {
                return;
            }

            LongTermChallengeExplanationScreen screen = UitkScreensManager.Instance.InstantiateScreen<LongTermChallengeExplanationScreen>();
            screen.Set(title, description, reward);
            Sydenor.UI.Common.ScreenSystem.Screens.Push(screen);
            
            // The flag is written only after the screen has been pushed, so later calls return
            // early.
            userSettingsManager.SaveRemoteSettings(data =>
            {
                data.OneTimeFlags[ExplanationDisplayedFlag] = true;
            });
        }
    }
}
