/*
 * Builds the settings screen from a content menu and a settings panel, and drives the panel
 * through a controller assembled from IoC services and scene objects found at runtime. LoadViews
 * creates both elements, hands ReScan to the panel as its UpdateNavigation callback, and then
 * rescans once. SetUpNavigation links the two elements so that focus moves right from the menu to
 * the panel and left back again.
 */
using Sydenor.UI.Common.ScreenSystem;
using Sydenor.UI.UIToolkit.Common;
using Sydenor.UI.UIToolkit.Common.Elements.Dashboard;
using Sydenor.UI.UIToolkit.Common.Elements.Utils;
using Caliburn.Micro;
using Sydenor.Backend.Settings;
using Sydenor.Backend.User;
using Sydenor.Backend.DeviceSet;
using Sydenor.Backend.FeatureFlags;
using Sydenor.Backend.Http.UrlProvider;
using Sydenor.UI.Sys.Sounds;
using Sydenor.UI.Training.AR;
using ArApp.Bff.Client;
using UnityEngine;

namespace Sydenor.UI.UIToolkit.Settings {
	public class DashboardSettingsScreen : UitkScreen, IScaling<DashboardScaling> {
		private SettingsPanel settingsPanel;
		private Common.Elements.Dashboard.ContentMenu contentMenu;

		public override string AnalyticName => "settings";
		protected override bool ApplySafeLeftOffset => true;

		public override void OnEscape() {
			Close();
		}

		protected override void LoadViews() {
			base.LoadViews();

			contentMenu = new Common.Elements.Dashboard.ContentMenu(root.AssertQ("ContentMenu"));
			// The menu gets Close as its callback, which is the same action that OnEscape runs.
			contentMenu.SetCompactMode(Close);

			// The screen passes itself as the last argument, so the controller can reach back to
			// this screen, for example through Refresh.
			var settingsController = new SettingsController(
				IoC.Get<AppSettingsManager>(),
				IoC.Get<IUserSettingsManager>(),
				IoC.Get<DeviceSetManager>(),
				IoC.Get<IFeatureFlagManager>(),
				IoC.Get<IUserProfileManager>(),
				IoC.Get<SydenorUrlProvider>(),
				Object.FindAnyObjectByType<SoundsController>(),
				Object.FindAnyObjectByType<TrainingARController>(),
				IoC.Get<IBffMiscClient>(),
				this);

			settingsPanel = new SettingsPanel(root.AssertQ("SettingsPanel"), settingsController);
			// The panel can request a navigation rescan whenever its focusable content changes,
			// and the call below does the first scan.
			settingsPanel.UpdateNavigation = ReScan;

			ReScan();
		}

		public void Refresh() => settingsPanel.Refresh();

		protected override void SetUpNavigation(UitkNavigation navigationToSet) {
			base.SetUpNavigation(navigationToSet);
			// The menu is the default focus target. The two nested calls link the menu and the
			// panel in both directions.
			navigation.Default = contentMenu;

			contentMenu.NestedNavigation(navigationToSet, right: settingsPanel);

			settingsPanel.NestedNavigation(navigationToSet, left: contentMenu);
		}
	}
}
