/*
 * Controller for the settings screen. It caches the screen component, reports the screen as
 * "settings" to the crash handler, and holds the Workout flag that the screens set and read.
 */
using Sydenor.UI.Common;
using Sydenor.UI.Common.Screens;
using UnityEngine;

namespace Sydenor.UI.Menu.Settings
{
    public class SettingsScreenController : AppScreenController
    {
        private SettingsScreenBase screen;

        public bool Workout { get; set; }

        protected override void Awake()
        {
            base.Awake();

            screen = GetComponent<SettingsScreenBase>();

            SetCrashHandlerScreenName("settings");
        }
    }
}
