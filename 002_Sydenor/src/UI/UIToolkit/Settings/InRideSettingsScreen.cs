/*
 * Opens the settings panel as an overlay during a ride, with a SettingsController built from
 * services resolved through IoC and from objects found in the scene. LoadViews creates the panel,
 * lets the backdrop and Escape close the screen, and makes the panel the default navigation
 * target. Set and Refresh only forward to the panel. settingsPanel is assigned nowhere else, so
 * both need LoadViews to have run first.
 */
using Sydenor.Backend.DeviceSet;
using Sydenor.Backend.FeatureFlags;
using Sydenor.Backend.Http.UrlProvider;
using Sydenor.Backend.Settings;
using Sydenor.Backend.Training.Settings;
using Sydenor.Backend.Translation;
using Sydenor.Backend.User;
using Caliburn.Micro;
using Sydenor.UI.Common.ScreenSystem;
using Sydenor.UI.Sys.Sounds;
using Sydenor.UI.Training.AR;
using Sydenor.UI.UIToolkit.Common.Elements;
using Sydenor.UI.UIToolkit.Common.Elements.Utils;
using Sydenor.UI.UIToolkit.Common;
using UnityEngine;
using VisualElementExtensions = Sydenor.UI.UIToolkit.Common.Elements.Utils.VisualElementExtensions;
using ArApp.Bff.Client;

namespace Sydenor.UI.UIToolkit.Settings
{
    public class InRideSettingsScreen : UitkScreen, IScaling<DashboardScaling>
    {
        // Fields -------------------------------------------------------------------------

        private SettingsPanel settingsPanel;

        // UitkScreen implementation ------------------------------------------------------

        public override string AnalyticName => "settings";

        protected override bool ApplySafeRightOffset => true;

        public override void OnEscape() => Close();

        protected override void Awake()
        {
            base.Awake();

            this.IsOverlayScreen = true;
        }

        protected override void LoadViews()
        {
            base.LoadViews();

            // FindAnyObjectByType returns null when no such object is in the scene, so the sound
            // and AR controllers passed here can be null. The screen itself is passed last.
            var controller = new SettingsController(
                IoC.Get<AppSettingsManager>(), 
                IoC.Get<IUserSettingsManager>(),
                IoC.Get<DeviceSetManager>(),
                IoC.Get<IFeatureFlagManager>(),
                IoC.Get<IUserProfileManager>(),
                IoC.Get<SydenorUrlProvider>(),
                FindAnyObjectByType<SoundsController>(),
                FindAnyObjectByType<TrainingARController>(),
                IoC.Get<IBffMiscClient>(),
                this);

            // The panel calls ReScan through UpdateNavigation when its visible elements change,
            // which keeps navigation in step with what is shown.
            this.settingsPanel = new SettingsPanel(
                root.AssertQ("SettingsPanel"),
                controller,
                Close)
            {
                UpdateNavigation = this.ReScan
            };

            var backdrop = root.AssertQ("Backdrop");
            backdrop.Clicked(Close);

            // Rescans once all elements and handlers exist.
            ReScan();
        }

        public void Set(TrainingScreenSettings settings, bool realityLevelModified) => this.settingsPanel.Set(settings, realityLevelModified);

        public void Refresh() => this.settingsPanel.Refresh();

        protected override void SetUpNavigation(UitkNavigation navigationToSet)
        {
            base.SetUpNavigation(navigationToSet);

            // The panel becomes the default focus target, and its own navigation is nested into
            // the screen's.
            navigation.Default = this.settingsPanel;
            this.settingsPanel.NestedNavigation(navigationToSet);
        }
    }

}
