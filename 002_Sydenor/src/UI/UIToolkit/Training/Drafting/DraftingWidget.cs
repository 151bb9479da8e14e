/*
 * Shows how well the current rider is drafting. A rider image slides along a track according to
 * the drafting factor, and a label joins a translated quality word with the power saved, in watts
 * or percent. Init stores the variant and enabled flag, reads the display unit and starts a 500 ms
 * poll of UpdateWidget. SetRider supplies the DraftingController that the poll reads. The
 * customization hooks open an editing screen, reset or re-read the unit, and fill the widget with
 * fixed sample values while it is being edited.
 */
using System;
using Sydenor.Backend;
using Sydenor.Backend.Training.Customization;
using Sydenor.Backend.Training.Physics;
using Sydenor.Backend.Training.Riders;
using Sydenor.Backend.Translation;
using Sydenor.Backend.Utils;
using Sydenor.UI.UIToolkit.Common;
using Sydenor.UI.UIToolkit.Common.Elements.Utils;
using Sydenor.UI.UIToolkit.Training.Customization;
using Sydenor.UI.UIToolkit.Training.Drafting.Customization;
using PeldaRia.Utils.Formatters;
using UnityEngine.UIElements;
using ScreenSystem = Sydenor.UI.Common.ScreenSystem;

namespace Sydenor.UI.UIToolkit.Training.Drafting
{
    public class DraftingWidget : UitkTemplateScript, ITrainingScreenWidget, ICustomizableEditation, ICustomizableMock
    {
        /// <summary>
        /// Exclusive upper bounds on the drafting factor for each quality level; a factor at or
        /// above 0.9 counts as Perfect.
        /// </summary>
        private const float DraftingFactorPoorThreshold = 0.2f;
        private const float DraftingFactorGoodThreshold = 0.6f;
        private const float DraftingFactorGreatThreshold = 0.9f;
        
        /// <summary>
        /// The lowercase name of each level is used as a USS class on the value label. NotSet is
        /// the starting value, so the first real level always differs from it and triggers the
        /// class and text update.
        /// </summary>
        private enum DraftingIndicator
        {
            NotSet,
            Poor,
            Good,
            Great,
            Perfect
        }
        
        private readonly string draftingLabelTextPoor;
        private readonly string draftingLabelTextGood;
        private readonly string draftingLabelTextGreat;
        private readonly string draftingLabelTextPerfect;
        
        private bool enabled;
        private DraftingController draftingController;
        private readonly IRideScreenCustomizationManager customizationManager;

        /// <summary>
        /// Last level applied to the label; it is compared on each tick so the class list and text
        /// are only swapped when the level changes.
        /// </summary>
        private DraftingIndicator draftingIndicator;
        private string draftingIndicatorText;
        private RideScreenVariant rideScreenVariant;
        private DraftingUnit draftingUnit;

        #region VisualElements

        private readonly Image rider;
        private readonly Label draftingValue;

        #endregion
        
        public DraftingWidget(VisualElement root)
            : base(root)
        {
            customizationManager = Caliburn.Micro.IoC.Get<IRideScreenCustomizationManager>();

            draftingValue = root.AssertQ<Label>("DraftingValue");
            rider = root.AssertQ<Image>("Rider");

            draftingLabelTextPoor = I18n.Get("InRideDraftingIndicatorPoorLabel");
            draftingLabelTextGood = I18n.Get("InRideDraftingIndicatorGoodLabel");
            draftingLabelTextGreat = I18n.Get("InRideDraftingIndicatorGreatLabel");
            draftingLabelTextPerfect = I18n.Get("InRideDraftingIndicatorPerfectLabel");
        }

        public void Init(RideScreenVariant variant, bool isEnabled)
        {
            rideScreenVariant = variant;
            enabled = isEnabled; 
            
            // The unit is read from the Route variant's drafting customization, whatever variant
            // was passed in.
            draftingUnit = customizationManager.GetDraftingWidget(RideScreenVariant.Route).IndicatorUnit;
            
            // From here on UpdateWidget runs every 500 ms; the widget stays hidden until a tick
            // finds active drafting.
            RegisterUpdateFunc(UpdateWidget, TimeSpan.FromMilliseconds(500));

            SetDisplay(false);
        }

        void ICustomizableMock.MockInit(RideScreenVariant variant)
        {
            SetDisplay(true);
            FillWithMockedData();
        }
        
        public void SetRider(BaseRouteRider trainingToSet)
        {
            draftingController = trainingToSet?.DraftingController;
        }
        
        private void UpdateWidget()
        {
            // Hidden when no controller is set, drafting is inactive, or the widget was disabled
            // in Init.
            if (draftingController is not {IsDraftingActive: true} || !enabled)
            {
                SetDisplay(false);
                return;
            }

            SetDisplay(true);

            // A NaN factor keeps the panel visible but hides the rider marker, and the label keeps
            // its previous text.
            if (double.IsNaN(draftingController.Factor))
            {
                rider.visible = false;
                return;
            }

            rider.visible = true;
            // The factor maps directly to a horizontal percentage, e.g. 0.45 puts the marker at
            // 45% of its parent's width.
            rider.style.left = new Length((float)draftingController.Factor * 100f, LengthUnit.Percent);
            
            // E.g. 0.45 is not below 0.2 but is below 0.6, so it is Good; 0.95 falls through to
            // Perfect.
            DraftingIndicator newIndicator = draftingController.Factor switch
            {
                < DraftingFactorPoorThreshold => DraftingIndicator.Poor,
                < DraftingFactorGoodThreshold => DraftingIndicator.Good,
                < DraftingFactorGreatThreshold => DraftingIndicator.Great,
                _ => DraftingIndicator.Perfect
            };

            if (draftingIndicator != newIndicator)
            {
                // Removes the previous level's class first (e.g. "good"), so only one level class
                // is on the label at a time.
                draftingValue.RemoveFromClassList(draftingIndicator.ToString().ToLower());
                draftingIndicator = newIndicator;
                draftingValue.AddToClassList(draftingIndicator.ToString().ToLower());

                draftingIndicatorText = draftingIndicator switch
                {
                    DraftingIndicator.Poor => draftingLabelTextPoor,
                    DraftingIndicator.Good => draftingLabelTextGood,
                    DraftingIndicator.Great => draftingLabelTextGreat,
                    _ => draftingLabelTextPerfect
                };
            }

            // Percent values are truncated, not rounded: 12.7 shows as "12 %".
            string indicator = 
                draftingUnit == DraftingUnit.Watts 
                    ? Units.FormatPower(draftingController.PowerSaving, UnitFormat.Style2)
                    : $"{(int)draftingController.PowerPercentSaving} %";

            draftingValue.text = draftingIndicatorText + " " + indicator;
        }

        void ICustomizableEditation.OnCustomizeEdit()
        {
            DraftingWidgetCustomizationScreen screen = UitkScreensManager.Instance.InstantiateScreen<DraftingWidgetCustomizationScreen>();
            
            // Passes MockInit as a callback so the editing screen can refresh this widget's sample
            // display.
            screen.Init(rideScreenVariant, () => ((ICustomizableMock)this).MockInit(rideScreenVariant));
            
            Sydenor.UI.Common.ScreenSystem.Screens.Push(screen);
        }

        void ICustomizableEditation.OnCustomizeReset()
        {
            // Only the indicator unit is restored from the variant's default; the change is
            // applied through the manager's mutator callback.
            customizationManager.SetDraftingWidget(rideScreenVariant, ds =>
            {
                DraftingWidgetCustomization @default = DraftingWidgetCustomization.CreateDefault(rideScreenVariant);
                ds.IndicatorUnit = @default.IndicatorUnit;
            });
        }
        
        /// <summary>
        /// Re-reads the unit so the next tick formats the value with the new setting.
        /// </summary>
        void ICustomizableAffected.OnCustomizeUpdate()
        {
            draftingUnit = customizationManager.GetDraftingWidget(RideScreenVariant.Route).IndicatorUnit;
        }
        
        /// <summary>
        /// Forces the Great class and label with fixed sample values (42 W or 11 %) without
        /// changing the stored drafting level.
        /// </summary>
        private void FillWithMockedData()
        {
            draftingValue.RemoveFromClassList(draftingIndicator.ToString().ToLower());
            draftingValue.AddToClassList(DraftingIndicator.Great.ToString().ToLower());
            
            draftingIndicatorText = draftingLabelTextGreat;

            string indicator = 
                customizationManager.GetDraftingWidget(RideScreenVariant.Route).IndicatorUnit == DraftingUnit.Watts
                    ? Units.FormatPower(42, UnitFormat.Style1)
                    : "11 %";
            draftingValue.text = draftingIndicatorText + " " + indicator;
        }
    }
}
