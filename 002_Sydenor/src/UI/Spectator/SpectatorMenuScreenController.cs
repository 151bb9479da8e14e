/*
 * Controls the spectator menu: it tags crash reports with its screen name on Awake, and opens a
 * settings screen with the language and workout-instruction options hidden by pushing it onto the
 * screen stack.
 */
using Sydenor.UI.Common.Navigation;
using Sydenor.UI.Common.Screens;
using Sydenor.UI.Menu.Settings;
using UnityEngine;

namespace Sydenor.UI.Spectator
{
    public class SpectatorMenuScreenController : AppScreenController
    {
        protected override void Awake()
        {
            base.Awake();

            SetCrashHandlerScreenName("spectotor_menu");
        }

        public void ShowSettings()
        {
            var settingsScreen = SettingsScreenBase.CreateScreen();
            settingsScreen.HideLanguage();
            settingsScreen.HideWorkoutInstructionSettings();
            ScreensController.Push(settingsScreen);
        }
    }
}
