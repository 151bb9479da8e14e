/*
 * Screen for choosing which parts of the climb ride view are shown, for one ride-screen variant.
 * LoadViews finds the preview widgets and toggles, makes the previews non-interactive, and wires
 * each toggle to write its setting and then call Reload. Init supplies the variant and the
 * managers that the properties read through, and it uses the climbWidget created in LoadViews.
 * Reload reads every setting back into the toggles and the preview styling, so the stored values
 * decide what is shown. Done invokes the change callback and closes the screen, while escape only
 * closes it.
 */
using Caliburn.Micro;
using Sydenor.UI.Common.ScreenSystem;
using Sydenor.UI.UIToolkit.Training.Customization;
using Sydenor.UI.UIToolkit.Common.Elements;
using Sydenor.UI.UIToolkit.Common.Elements.Utils;
using UnityEngine.UIElements;
using Sydenor.Backend.Training.Customization;
using Sydenor.UI.UIToolkit.Common;
using Sydenor.Backend.User;
using System;

namespace Sydenor.UI.UIToolkit.Training.Climb.Customization
{
    public class ClimbWidgetCustomizationScreen : UitkScreen, IScaling<DashboardScaling>
    {

        private IRideScreenCustomizationManager customizationManager;
        private IUserSettingsManager userSettingsManager;
        private Button doneButton;
        private VisualElement lapWidget;
        private VisualElement pauseWidget;
        private VisualElement kudosWidget;
        private ClimbWidget climbWidget;
        private Toggle routeNameToggle;
        private Toggle lapToggle;
        private Toggle pauseToggle;
        private Toggle kudosToggle;
        private Toggle climbsToggle;

        private RideScreenVariant rideScreenVariant;
        private Action onChanged;
        /// <summary>
        /// Each property reads and writes through the customization manager for the current variant
        /// on every access; nothing is cached here.
        /// </summary>
        private bool RouteNameEnabled
        {
            get => customizationManager.GetClimbWidget(rideScreenVariant).RouteNameVisibility;
            set => customizationManager.SetClimbWidget(rideScreenVariant, x => x.RouteNameVisibility = value);
        }

        private bool LapEnabled
        {
            get => customizationManager.GetClimbWidget(rideScreenVariant).LapButtonVisibility;
            set => customizationManager.SetClimbWidget(rideScreenVariant, x => x.LapButtonVisibility = value);
        }

        private bool PauseEnabled
        {
            get => customizationManager.GetPauseButtonWidget(rideScreenVariant).PauseButtonVisibility;
            set => customizationManager.SetPauseButtonWidget(rideScreenVariant, x => x.PauseButtonVisibility = value);
        }

        /// <summary>
        /// Kudos is stored in local user settings and is not keyed by variant, unlike the other
        /// options.
        /// </summary>
        private bool KudosEnabled
        {
            get => userSettingsManager.GetLocalSettings().KudosEnabled;
            set => userSettingsManager.SaveLocalSettings(s => s.KudosEnabled = value);
        }

        private bool ClimbsEnabled
        {
            get => customizationManager.GetRouteClimbsWidget(rideScreenVariant).RouteClimbsVisibility;
            set => customizationManager.SetRouteClimbsWidget(rideScreenVariant, x => x.RouteClimbsVisibility = value);
        }

        public override string AnalyticName => "climb-widget-customization";
    
        public void Init(RideScreenVariant variant, Action onChangedAction)
        {
            rideScreenVariant = variant;
            onChanged = onChangedAction;
            customizationManager = IoC.Get<IRideScreenCustomizationManager>();
            userSettingsManager = IoC.Get<IUserSettingsManager>();

            ((ICustomizableMock)climbWidget).MockInit(rideScreenVariant);

            // The first sync runs only after the variant and managers are set, since every
            // property reads through them.
            Reload();
        }

        protected override void LoadViews()
        {
            base.LoadViews();
            var widgetsBox = root.AssertQ("Widgets");
            lapWidget = widgetsBox.AssertQ("LapButtonWidget");
            pauseWidget = widgetsBox.AssertQ("PauseButtonWidget");
            kudosWidget = widgetsBox.AssertQ("KudosSimpleButtonWidget");
            climbWidget = new ClimbWidget(widgetsBox.AssertQ("ClimbWidget"));
            var optionsBox = root.AssertQ("OptionsBox");
            routeNameToggle = optionsBox.AssertQ("RouteName").AssertQ<Toggle>("Toggle");
            lapToggle = optionsBox.AssertQ("Lap").AssertQ<Toggle>("Toggle");
            pauseToggle = optionsBox.AssertQ("Pause").AssertQ<Toggle>("Toggle");
            kudosToggle = optionsBox.AssertQ("Kudos").AssertQ<Toggle>("Toggle");
            climbsToggle = optionsBox.AssertQ("Climbs").AssertQ<Toggle>("Toggle");
            doneButton = root.AssertQ<Button>("DoneButton");
            // The previews are for display only: child picking is turned off and their buttons
            // cannot take focus, so navigation does not land on them.
            lapWidget.DeactivateChildrenPicking();
            kudosWidget.DeactivateChildrenPicking();
            pauseWidget.DeactivateChildrenPicking();
            lapWidget.AssertQ<Button>().focusable = false;
            kudosWidget.AssertQ<Button>().focusable = false;
            pauseWidget.AssertQ<Button>().focusable = false;
            climbWidget.Root.DeactivateChildrenPicking();
            // Every toggle writes its property and then reloads, so the toggles and previews show
            // the value read back from storage.
            routeNameToggle.RegisterValueChangedCallback(evt =>
            {
                RouteNameEnabled = evt.newValue;
                Reload();
            });
            lapToggle.RegisterValueChangedCallback(evt =>
            {
                LapEnabled = evt.newValue;
                Reload();
            });
            pauseToggle.RegisterValueChangedCallback(evt =>
            {
                PauseEnabled = evt.newValue;
                Reload();
            });
            kudosToggle.RegisterValueChangedCallback(evt =>
            {
                KudosEnabled = evt.newValue;
                Reload();
            });
            climbsToggle.RegisterValueChangedCallback(evt =>
            {
                ClimbsEnabled = evt.newValue;
                Reload();
            });
            doneButton.Clicked(Finish);
        }

        private void Reload()
        {
            // SetValueWithoutNotify keeps the value-changed callbacks from running again, which
            // would write the setting and reload once more.
            routeNameToggle.SetValueWithoutNotify(RouteNameEnabled);
            var lapEnabled = LapEnabled;
            // Turned-off widgets stay in the preview and carry the "disabled" class.
            lapWidget.EnableInClassList("disabled", !lapEnabled);
            lapToggle.SetValueWithoutNotify(lapEnabled);
            var pauseEnabled = PauseEnabled;
            pauseWidget.EnableInClassList("disabled", !pauseEnabled);
            pauseToggle.SetValueWithoutNotify(pauseEnabled);
            var kudosEnabled = KudosEnabled;
            kudosWidget.EnableInClassList("disabled", !kudosEnabled);
            kudosToggle.SetValueWithoutNotify(kudosEnabled);
            // Route name and climbs have no preview element of their own here; after the toggles
            // are set, the climb widget preview is asked to refresh through OnCustomizeUpdate.
            climbsToggle.SetValueWithoutNotify(ClimbsEnabled);
            ((ICustomizableAffected)climbWidget).OnCustomizeUpdate();
        }

        protected override void SetUpNavigation(UitkNavigation navigationToSet)
        {
            // Focus starts on the Done button.
            navigationToSet.Default = doneButton;
            // For each focusable element, all four navigation directions are set to root.
            foreach (var child in root.Query().Where(x => x.focusable).ToList())
            {
                child.Navigation(navigation)
                    .Left(root)
                    .Right(root)
                    .Up(root)
                    .Down(root);
            }
        }

        public override void OnEscape()
        {
            // Escape closes without invoking onChanged, though the toggles have already saved each
            // change.
            Close();
        }

        private void Finish()
        {
            // Only the Done path raises onChanged before closing.
            onChanged?.Invoke();
            Close();
        }
    }
}
