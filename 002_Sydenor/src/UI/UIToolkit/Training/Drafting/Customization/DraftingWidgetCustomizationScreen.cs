/*
 * Lets the user choose the drafting widget's indicator unit, watts or percent, for one ride screen
 * variant. Setup uses the buttons found in LoadViews, so views must be loaded before Init is
 * called. Init stores the variant and the change callback, gets the customization manager from
 * IoC, highlights the saved unit and builds a preview widget. Choosing a different unit saves it
 * at once and rebuilds the preview. Done then calls the callback and closes the screen, while
 * Escape only closes it.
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

namespace Sydenor.UI.UIToolkit.Training.Drafting.Customization
{
    public class DraftingWidgetCustomizationScreen : UitkScreen, IScaling<TrainingScaling>
    {
        private readonly Dictionary<DraftingUnit, Button> unitOptions = new Dictionary<DraftingUnit, Button>();

        private IRideScreenCustomizationManager customizationManager;

        private DraftingWidget draftingWidget;

        private Button doneButton;
        private Button wattsSelectButton;
        private Button percentageSelectButton;
        private DraftingUnit selectedUnit;

        public override string AnalyticName => "drafting-widget-customization";

        private RideScreenVariant rideScreenVariant;
        private Action onChanged;

        public void Init(RideScreenVariant variant, Action onChangedAction)
        {
            rideScreenVariant = variant;
            onChanged = onChangedAction;
            customizationManager = IoC.Get<IRideScreenCustomizationManager>();
            Setup();
        }

        protected override void LoadViews()
        {
            base.LoadViews();

            // Clearing first lets LoadViews run again without Add throwing on duplicate keys.
            unitOptions.Clear();
            wattsSelectButton = root.AssertQ<Button>("Watts");
            percentageSelectButton = root.AssertQ<Button>("Percentage");

            unitOptions.Add(DraftingUnit.Watt, wattsSelectButton);
            unitOptions.Add(DraftingUnit.Percent, percentageSelectButton);

            doneButton = root.AssertQ<Button>("DoneButton");
            doneButton.Clicked(Finish);
        }

        private void Setup()
        {
            selectedUnit = customizationManager.GetDraftingWidget(rideScreenVariant).IndicatorUnit;
            SetUpUnitButtons();
            ReloadDrafting();
        }

        /// <summary>
        /// A fresh preview widget is built on the same element after each unit change and
        /// initialized for the current variant.
        /// </summary>
        private void ReloadDrafting()
        {
            draftingWidget = null;
            draftingWidget = new DraftingWidget(root.AssertQ("DraftingWidget"));
            ((ICustomizableMock)draftingWidget).MockInit(rideScreenVariant);
        }

        /// <summary>
        /// The three buttons form a loop in both directions: Watts, Percentage, Done, then back to
        /// Watts.
        /// </summary>
        protected override void SetUpNavigation(UitkNavigation navigationToSet)
        {
            navigationToSet.Default = doneButton;
            doneButton.Navigation(navigationToSet).Up(percentageSelectButton).Down(wattsSelectButton);
            percentageSelectButton.Navigation(navigationToSet).Up(wattsSelectButton).Down(doneButton);
            wattsSelectButton.Navigation(navigationToSet).Down(percentageSelectButton).Up(doneButton);
        }

        /// <summary>
        /// Closes without calling onChanged, although any unit change was already saved when it was
        /// picked.
        /// </summary>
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
            unitOptions.ForEach(unit => { unit.Value.RemoveFromClassList("current"); });

            SetUpUnitButton(DraftingUnit.Watt);
            SetUpUnitButton(DraftingUnit.Percent);
        }

        private void SetUpUnitButton(DraftingUnit option)
        {
            var selectButton = unitOptions[option];

            if (option == selectedUnit)
            {
                selectButton.AddToClassList("current");
            }

            // The lambda captures option, so each button reports its own unit.
            selectButton.Clicked(() => OnUnitSelected(option));
        }

        /// <summary>
        /// Choosing the current unit again does nothing. Otherwise the highlight moves, the new
        /// unit is saved through the manager, and the preview is rebuilt to show it.
        /// </summary>
        private void OnUnitSelected(DraftingUnit type)
        {
            if (selectedUnit == type)
            {
                return;
            }

            unitOptions[selectedUnit]?.RemoveFromClassList("current");
            unitOptions[type]?.AddToClassList("current");

            customizationManager.SetDraftingWidget(rideScreenVariant, c => { c.IndicatorUnit = type; });
            selectedUnit = type;
            ReloadDrafting();
        }
    }
}
