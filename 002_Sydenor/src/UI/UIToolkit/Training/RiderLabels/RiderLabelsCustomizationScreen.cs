/*
 * A screen for turning rider labels on or off for one ride screen variant, along with their power
 * value and power bar. Init stores the variant and the completion callback, gets the customization
 * manager from the IoC container and calls Reload. Reload touches the queried toggles and image,
 * so LoadViews must have run before Init. Each toggle callback writes its setting to the manager
 * straight away and then calls Reload. Reload pushes the stored state back into the controls
 * without firing their callbacks and refreshes the preview image. Done calls the callback and
 * closes the screen.
 */
using System;
using Caliburn.Micro;
using Sydenor.Backend.Training.Customization;
using Sydenor.UI.Common.ScreenSystem;
using Sydenor.UI.UIToolkit.Common;
using Sydenor.UI.UIToolkit.Common.Elements;
using Sydenor.UI.UIToolkit.Common.Elements.Utils;
using UnityEngine;
using UnityEngine.UIElements;

namespace Sydenor.UI.UIToolkit.Training.RiderLabels
{
    public class RiderLabelsCustomizationScreen : UitkScreen, IScaling<DashboardScaling>
    {
        private IRideScreenCustomizationManager customizationManager;

        private Button doneButton;

        private Action onChanged;
        private VisualElement powerBarContainer;

        private Toggle powerBarToggle;
        private VisualElement powerIndicatorContainer;

        private Toggle powerIndicatorToggle;
        private Image previewImage;
        private Button resetButton;

        private Toggle riderLabelsToggle;
        private RideScreenVariant rideScreenVariant;

        /// <summary>
        /// This is an explicit IScaling implementation, so the 1200x610 value can only be read
        /// through that interface.
        /// </summary>
        Vector2Int? IScaling.MinimumReferenceResolution => new Vector2Int(1200, 610);

        /// <summary>
        /// The power unit comes from the nearby riders widget settings, not the rider label
        /// settings. Here it only picks the preview image class.
        /// </summary>
        private OtherRidersPowerUnit PowerUnit => customizationManager.GetNearbyRidersWidget(rideScreenVariant).IndicatorUnit;

        /// <summary>
        /// These three properties read from the manager on every access and keep no local copy.
        /// Their setters pass a lambda that changes the rider label settings of this variant only.
        /// </summary>
        private bool RiderLabelsEnabled
        {
            get => customizationManager.GetRiderLabels(rideScreenVariant).Visibility;
            set => customizationManager.SetRiderLabels(rideScreenVariant, x => x.Visibility = value);
        }

        private bool PowerIndicatorEnabled
        {
            get => customizationManager.GetRiderLabels(rideScreenVariant).PowerValueVisibility;
            set => customizationManager.SetRiderLabels(rideScreenVariant, x => x.PowerValueVisibility = value);
        }

        private bool PowerBarEnabled
        {
            get => customizationManager.GetRiderLabels(rideScreenVariant).PowerBarVisibility;
            set => customizationManager.SetRiderLabels(rideScreenVariant, x => x.PowerBarVisibility = value);
        }

        public override string AnalyticName => "rider-labels-customization";

        public void Init(RideScreenVariant variant, Action onChangedAction)
        {
            rideScreenVariant = variant;
            onChanged = onChangedAction;
            customizationManager = IoC.Get<IRideScreenCustomizationManager>();
            Reload();
        }

        protected override void LoadViews()
        {
            base.LoadViews();
            previewImage = root.AssertQ<Image>("PreviewImage");

            var optionsContainer = root.AssertQ("OptionsBox");
            riderLabelsToggle = optionsContainer.AssertQ("RiderLabels").AssertQ<Toggle>("Toggle");
            powerIndicatorContainer = optionsContainer.AssertQ("PowerIndicator");
            powerIndicatorToggle = powerIndicatorContainer.AssertQ<Toggle>("Toggle");
            powerBarContainer = optionsContainer.AssertQ("PowerBar");
            powerBarToggle = powerBarContainer.AssertQ<Toggle>("Toggle");
            doneButton = root.AssertQ<Button>("DoneButton");
            resetButton = root.AssertQ<Button>("ResetButton");

            // No loop forms here, because Reload sets the toggle values with SetValueWithoutNotify
            // and so does not fire this callback again.
            riderLabelsToggle.RegisterValueChangedCallback(evt =>
                                                           {
                                                               RiderLabelsEnabled = evt.newValue;
                                                               Reload();
                                                           });

            powerIndicatorToggle.RegisterValueChangedCallback(evt =>
                                                              {
                                                                  PowerIndicatorEnabled = evt.newValue;
                                                                  Reload();
                                                              });

            powerBarToggle.RegisterValueChangedCallback(evt =>
                                                        {
                                                            PowerBarEnabled = evt.newValue;
                                                            Reload();
                                                        });

            doneButton.Clicked(Finish);
            resetButton.Clicked(ResetToDefault);
        }

        private void Reload()
        {
            riderLabelsToggle.SetValueWithoutNotify(RiderLabelsEnabled);
            // While labels are off, both sub-toggles show as unchecked, but their stored values
            // are kept. For example, with labels off and power bar stored as true, the power bar
            // box is unchecked; after labels are turned back on it is checked again.
            powerIndicatorToggle.SetValueWithoutNotify(RiderLabelsEnabled && PowerIndicatorEnabled);
            powerBarToggle.SetValueWithoutNotify(RiderLabelsEnabled && PowerBarEnabled);

            EnablePowerIndicatorToggle(RiderLabelsEnabled);
            EnablePowerBarToggle(RiderLabelsEnabled);

            UpdatePreviewImage();
        }

        /// <summary>
        /// When labels are off, only the "off" class remains. When they are on, "wkg" and "ftp" can
        /// never be set together, because PowerUnit has a single value. If the unit is neither of
        /// the two, the preview has no power class.
        /// </summary>
        private void UpdatePreviewImage()
        {
            if (!RiderLabelsEnabled)
            {
                previewImage.EnableInClassList("off", true);
                previewImage.RemoveFromClassList("wkg");
                previewImage.RemoveFromClassList("ftp");
                previewImage.RemoveFromClassList("powerbar");

                return;
            }

            previewImage.EnableInClassList("off", false);
            previewImage.EnableInClassList("powerbar", PowerBarEnabled);
            previewImage.EnableInClassList("wkg", PowerIndicatorEnabled && PowerUnit == OtherRidersPowerUnit.PowerPerWeight);
            previewImage.EnableInClassList("ftp", PowerIndicatorEnabled && PowerUnit == OtherRidersPowerUnit.Ftp);
        }

        /// <summary>
        /// Done is the default focus. Every focusable element in the tree gets its left, right, up
        /// and down navigation pointed at root.
        /// </summary>
        protected override void SetUpNavigation(UitkNavigation navigationToSet)
        {
            navigationToSet.Default = doneButton;
            var focusableElements = root.Query().Where(x => x.focusable).ToList();
            foreach (var focusableElement in focusableElements)
                focusableElement.Navigation(navigationToSet).Left(root).Right(root).Up(root).Down(root);
        }

        private void EnablePowerIndicatorToggle(bool enable)
        {
            powerIndicatorContainer.EnableInClassList("disabled", !enable);
            powerIndicatorToggle.SetEnabled(enable);
        }

        private void EnablePowerBarToggle(bool enable)
        {
            powerBarContainer.EnableInClassList("disabled", !enable);
            powerBarToggle.SetEnabled(enable);
        }

        /// <summary>
        /// Escape closes the screen without calling onChanged. Settings already written to the
        /// manager stay changed, but the caller is not told.
        /// </summary>
        public override void OnEscape() => Close();

        private void Finish()
        {
            onChanged?.Invoke();
            Close();
        }

        /// <summary>
        /// The defaults are labels on, power value off and power bar off. They are written to the
        /// manager at once, not only when Done is pressed.
        /// </summary>
        private void ResetToDefault()
        {
            RiderLabelsEnabled = true;
            PowerIndicatorEnabled = false;
            PowerBarEnabled = false;
            Reload();
        }
    }
}
