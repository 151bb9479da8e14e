/*
 * Lets the user pick which power unit the nearby-riders widget shows for one ride screen variant,
 * with a live preview. LoadViews binds the two unit buttons, the save buttons and a mock widget.
 * Init then stores the variant and the completion callback, resolves the customization manager
 * from the IoC container and runs Setup, which reads the stored unit and marks its button. Each
 * selection is written to the manager at once, so Finish only adds the onChanged callback before
 * closing, while Escape closes without it.
 */
using System;
using System.Collections.Generic;
using Caliburn.Micro;
using Sydenor.Backend.Training.Customization;
using Sydenor.UI.Common.ScreenSystem;
using Sydenor.UI.UIToolkit.Common;
using Sydenor.UI.UIToolkit.Common.Elements;
using Sydenor.UI.UIToolkit.Common.Elements.Utils;
using Sydenor.UI.UIToolkit.Training.Customization;
using PeldaRia.Utils;
using UnityEngine.UIElements;

namespace Sydenor.UI.UIToolkit.Training.NearbyRiders.Customization
{
    public class NearbyRidersWidgetCustomizeScreen : UitkScreen, IScaling<DashboardScaling>
    {
        /// <summary>
        /// Number of mock riders the preview is reloaded with.
        /// </summary>
        private const int DisplayLimit = 6;
        /// <summary>
        /// Maps each selectable unit to its button; OnUnitSelected moves the "current" class
        /// between entries through this lookup, so every unit that can be selected needs an entry
        /// here.
        /// </summary>
        private readonly Dictionary<OtherRidersPowerUnit, Button> unitOptions = new();

        private IRideScreenCustomizationManager customizationManager = null!;

        private NearbyRidersWidget nearbyRidersWidget = null!;

        private Button finishButton = null!;
        private Button resetButton = null!;
        private Button weightedPowerSelectButton = null!;
        private Button ftpSelectButton = null!;
        private OtherRidersPowerUnit selectedUnit;
        
        private RideScreenVariant rideScreenVariant;
        private Action onChanged;
        public override string AnalyticName => "nearby-riders-widget-customization";

        public void Init(RideScreenVariant variant, Action onChangedAction)
        {
            rideScreenVariant = variant;
            onChanged = onChangedAction;
            
            customizationManager = Caliburn.Micro.IoC.Get<IRideScreenCustomizationManager>();
            Setup();
        }
        
        protected override void LoadViews()
        {
            base.LoadViews();

            weightedPowerSelectButton = root.AssertQ<Button>("WeightedPowerOption");
            ftpSelectButton = root.AssertQ<Button>("FtpOption").AssertQ<Button>();

            nearbyRidersWidget = new NearbyRidersWidget(root.AssertQ("NearbyRidersWidget"), null);
            ((ICustomizableMock)nearbyRidersWidget).MockInit(rideScreenVariant);
            
            // Cleared first because Dictionary.Add throws on a key that is already present, which
            // would happen if the views were loaded again.
            unitOptions.Clear();
            unitOptions.Add(OtherRidersPowerUnit.PowerPerWeight, weightedPowerSelectButton);
            unitOptions.Add(OtherRidersPowerUnit.Ftp, ftpSelectButton);

            var saveButtons = root.AssertQ("SaveButtons");
            finishButton = saveButtons.AssertQ<Button>("FinishButton");
            resetButton = saveButtons.AssertQ<Button>("ResetButton");

            finishButton.Clicked(Finish);
            resetButton.Clicked(ResetChanges);
        }

        private void Setup()
        {
            // This local shadows the widget field: it holds the stored customization for the
            // variant, not the preview element.
            var nearbyRidersWidget = customizationManager.GetNearbyRidersWidget(rideScreenVariant);

            selectedUnit = nearbyRidersWidget.IndicatorUnit;
            SetUpUnitButtons();
            ReloadNearbyRiders();
        }

        private void ReloadNearbyRiders()
        {
            nearbyRidersWidget.MockReloadRiders(DisplayLimit);
        }

        private void ResetChanges()
        {
            // Only the indicator unit is copied from the defaults; Setup then rereads the manager
            // so the buttons reflect the restored value.
            var defaultCustomization = NearbyRidersWidgetCustomization.CreateDefault(rideScreenVariant);
            
            customizationManager.SetNearbyRidersWidget(
                rideScreenVariant,
                c => { c.IndicatorUnit = defaultCustomization.IndicatorUnit; }
            );
            Setup();
        }

        protected override void SetUpNavigation(UitkNavigation navigationToSet)
        {
            navigationToSet.Default = finishButton;
            
            finishButton.Navigation(navigationToSet)
                .Right(resetButton)
                .Up(ftpSelectButton);
            resetButton.Navigation(navigationToSet)
                .Left(finishButton)
                .Up(ftpSelectButton);
            // Weighted power sits above FTP, and pressing Up on it wraps to the finish button,
            // closing the vertical loop.
            ftpSelectButton.Navigation(navigationToSet)
                .Up(weightedPowerSelectButton)
                .Down(finishButton);
            weightedPowerSelectButton.Navigation(navigationToSet)
                .Down(ftpSelectButton)
                .Up(finishButton);
        }

        public override void OnEscape()
        {
            Close();
        }

        private void Finish()
        {
            onChanged?.Invoke();
            
            Close();
        }

        private void SetUpUnitButtons()
        {
            // All highlights are stripped before re-marking, so that after a reset only the
            // restored unit's button keeps "current".
            unitOptions.ForEach(unit => unit.Value.RemoveFromClassList("current"));
            SetUpUnitButton(OtherRidersPowerUnit.PowerPerWeight);
            SetUpUnitButton(OtherRidersPowerUnit.Ftp);
        }

        private void SetUpUnitButton(OtherRidersPowerUnit type)
        {
            var button = unitOptions[type];
              
            if (type == selectedUnit)
            {
                button.AddToClassList("current");
            }

            button.Clicked(() => { OnUnitSelected(type); });
        }

        private void OnUnitSelected(OtherRidersPowerUnit type)
        {
            // Clicking the unit that is already selected does nothing: no write, no reload and no
            // message.
            if (selectedUnit == type)
            {
                return;
            }

            // Example: with PowerPerWeight selected and Ftp clicked, the weighted button loses
            // "current", the FTP button gains it, Ftp is stored for the variant, the preview
            // reloads and an OtherRidersPowerUnitChangedMessage carrying Ftp is published.
            unitOptions[selectedUnit]?.RemoveFromClassList("current");
            unitOptions[type]?.AddToClassList("current");

            customizationManager.SetNearbyRidersWidget(
                rideScreenVariant,
                c => { c.IndicatorUnit = type; }
            );

            // The field is updated only after the old button was unhighlighted, since that step
            // looks up the previous unit.
            selectedUnit = type;
            
            ReloadNearbyRiders();
            messenger.PublishOnUIThread(new OtherRidersPowerUnitChangedMessage(selectedUnit));
        }
    }
}
