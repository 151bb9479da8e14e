/*
 * Shows the elapsed cooldown time in a dialog aligned to the top with no dimming overlay. The
 * label is refreshed by a scheduler on the root element that repeats every 1000 ms. Each tick also
 * shows or hides the gear-shift buttons according to ShiftingButtonsEnabled. The finish button and
 * Escape both close the dialog and then run the finish action.
 */
using System;
using Sydenor.Backend.Training.Route;
using Sydenor.UI.UIToolkit.Common.Elements;
using Sydenor.UI.UIToolkit.Common.Elements.Utils;
using PeldaRia.Utils.Formatters;
using UnityEngine.UIElements;

namespace Sydenor.UI.UIToolkit.Common.Dialogs
{
    public class CoolDownDialog : UitkDialog, IDialogWithShifting
    {
        private readonly Label coolDownTimeLabel;

        private readonly VisualElement shiftingButtonsContainer;

        /// <summary>
        /// Set from outside. The change appears only on the next scheduled tick, so it can take up
        /// to a second to show.
        /// </summary>
        public bool ShiftingButtonsEnabled { get; set; }

        public override VisualElement Root { get; }

        private readonly Action leaveAction;
        private readonly CooldownTraining cooldownTraining;

        public CoolDownDialog(CooldownTraining cooldown, Action finish, Action shiftGearPlus = null, Action shiftGearMinus = null) 
        {
            Style = new PlacementStyle { OverlayColor = UnityEngine.Color.clear, Alignment = UnityEngine.UIElements.Justify.FlexStart };
            Root = UitkScreensManager.Instance.GetDialogAsset<CoolDownDialog>().CloneTree();

            coolDownTimeLabel = Root.AssertQ("CoolDownBox").AssertQ<Label>("Value");
            var finishButton = Root.AssertQ<Button>("FinishButton");
            shiftingButtonsContainer = Root.AssertQ("ShiftingButtons");

            var shiftMinusButton = shiftingButtonsContainer.AssertQ<Button>("ShiftMinus");
            var shiftPlusButton = shiftingButtonsContainer.AssertQ<Button>("ShiftPlus");

            // Gear callbacks are optional. A button with no callback stays clickable but does
            // nothing.
            shiftMinusButton.Clicked(() => shiftGearMinus?.Invoke());
            shiftPlusButton.Clicked(() => shiftGearPlus?.Invoke());

            // Shows zero until the first scheduled update replaces it.
            coolDownTimeLabel.text = TimeFormatter.Format(0, TimeFormat.Style1);
            finishButton.Clicked(() => CloseAnd(finish));
            leaveAction = finish;
            cooldownTraining = cooldown;
            
            Root.schedule.Execute(Update).Every(1000);
        }

        public void Update()
        {
            // With no cooldown training the label stays at zero, and the shifting container's
            // visibility is never updated.
            if (cooldownTraining == null) return;
            
            coolDownTimeLabel.text = TimeFormatter.Format(cooldownTraining.Time, TimeFormat.Style1);
            shiftingButtonsContainer.SetDisplay(ShiftingButtonsEnabled);
        }

        /// <summary>
        /// Closes before running the action, so the action runs after the dialog is gone.
        /// </summary>
        private void CloseAnd(Action action)
        {
            Close();
            action?.Invoke();
        }

        public override void OnEscape() => CloseAnd(leaveAction);
    }
}
