/*
 * Holds the delegates that the training menu's buttons invoke and the ride-type flags that decide
 * which settings are hidden, and pushes the sensor and settings screens. Awake caches the
 * MenuScreen on the same GameObject, and SetDisabledButtons uses it to toggle button
 * interactability.
 */
using System;
using UnityEngine.UI;
using Sydenor.UI.Common.Screens;
using Sydenor.UI.Device;
using Sydenor.UI.Menu;
using Sydenor.UI.Menu.Settings;

using I18n = Sydenor.Backend.Translation.I18n;

namespace Sydenor.UI.Training.Menu
{
    public class MenuScreenController : AppScreenController
    {
        private MenuScreen screen;

        public Action EndRideAction { get; set; }

        public Action MapAction { get; set; }

        public Action VideoAction { get; set; }

        public Action StatisticsAction { get; set; }

        public Action FindRiderAction { get; set; }

        public Action LapAction { get; set; }
        
        public bool Race { get; set; }

        public bool Workout { get; set; }
        
        public bool FreeStyleWorkout { get; set; }

        public bool ARUnavalailable { get; set; }

        protected override void Awake()
        {
            base.Awake();

            SetCrashHandlerScreenName("training_menu");

            screen = GetComponent<MenuScreen>();
        }

        /// <summary>
        /// EndRide is toggled on every screen. The lap flag only applies to a MenuScreenMobile, and
        /// it is ignored once its LapButton is null, including after RemoveLapButton has destroyed
        /// it, through Unity's null comparison.
        /// </summary>
        public void SetDisabledButtons(bool endRideDisabled = false, bool lapDisabled = false)
        {
            screen.EndRide.Button.ButtonComponent.interactable = !endRideDisabled;
            if (screen is MenuScreenMobile mobileScreen)
            {
                if (mobileScreen.LapButton == null)
                {
                    return;
                }

                mobileScreen.LapButton.Button.ButtonComponent.interactable = !lapDisabled;
            }
        }

        public void ShowSensorSettings()
        {
            ScreensController.Push(PairedDevicesScreenFactory.CreateScreen(null, false));
        }

        /// <summary>
        /// The local screen hides the cached field. Language and workout-instruction settings are
        /// always hidden. The flags are checked independently, so several may apply; for example,
        /// Workout together with FreeStyleWorkout hides auto-pause either way.
        /// </summary>
        public void ShowSettings()
        {
            var screen = SettingsScreenBase.CreateScreen();
            screen.HideLanguage();
            screen.HideWorkoutInstructionSettings();

            if (Race)
            {
                screen.HideRealityLevelSettings();
            }

            if (Workout)
            {
                screen.SetWorkoutSpecificSettings();
                screen.HideRealityLevelSettings();
                screen.HideAutoPauseSettings();
            }
            
            if (FreeStyleWorkout)
            {
                screen.HideAutoPauseSettings();
            }

            if (ARUnavalailable)
            {
                screen.HideGhostRidersSettings();
            }

            ScreensController.Push(screen);
        }
    }
}
