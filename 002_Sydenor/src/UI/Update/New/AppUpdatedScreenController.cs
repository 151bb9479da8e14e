/*
 * Controls the what's-new screen. Awake resolves the settings manager and the screen on the same
 * object, Set forwards entries to the screen, and Start records that the screen has been shown.
 */
using System.Collections.Generic;

using Sydenor.UI.Common.Screens;

using Caliburn.Micro;

using Sydenor.Backend.User;
using Sydenor.Backend.User.Settings;
using Sydenor.Backend.Updater;

namespace Sydenor.UI.Update.New
{
    public class AppUpdatedScreenController : AppScreenController
    {
        private IUserSettingsManager userSettingsManager;
        private AppUpdatedScreenBase screen;

        protected override void Awake()
        {
            base.Awake();
            userSettingsManager = IoC.Get<IUserSettingsManager>();
            screen = GetComponent<AppUpdatedScreenBase>();
        }

        protected override void Start()
        {
            base.Start();
            SetAppUpdatedScreenDisplayed();
        }

        public void Set(List<WhatsNewEntry> features)
        {
            screen.Set(features);
        }

        private void SetAppUpdatedScreenDisplayed()
        {
            // This is saved as soon as the screen starts, so the flag is cleared even if the user
            // never interacts.
            userSettingsManager.SaveLocalSettings(s => s.ShowAppUpdatedScreen = false);
        }
    }
}
