/*
 * Builds a picker that lists the training indicators grouped by category, each shown as a button
 * holding a live mock of that indicator, and reports the one the user picks. LoadViews runs first:
 * it grabs the layout elements, takes the category and button templates from placeholder elements,
 * and wires both closing paths. Init then stores the indicator source and the current choice and
 * calls Reload, which rebuilds the list, and Refresh, which marks the current entry. A button
 * click goes through ItemClicked, which updates the current choice, re-marks the buttons and
 * invokes OnChanged with the new type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using Sydenor.Backend.Training.Customization;
using Sydenor.UI.Common.ScreenSystem;
using Sydenor.UI.UIToolkit.Common;
using Sydenor.UI.UIToolkit.Common.Elements;
using Sydenor.UI.UIToolkit.Common.Elements.Utils;
using UnityEngine;
using UnityEngine.UIElements;

namespace Sydenor.UI.UIToolkit.Training.Main.Customize
{
    public class MainWidgetTweakIndicatorScreen : UitkScreen, IScaling<DashboardScaling>
    {
        public override string AnalyticName => "main-widget-tweak-indicator";

        [CanBeNull] public Action<TrainingStatsIndicatorType> OnChanged { get; set; }

        protected override bool ApplySafeRightOffset => true;

        /// <summary>
        /// Filled by Reload and read by Refresh to toggle the "current" class; nothing here removes
        /// entries, and Dictionary.Add throws if the same indicator type is added twice, for
        /// example when it appears in two categories.
        /// </summary>
        private readonly Dictionary<TrainingStatsIndicatorType, Button> indicatorButtons =
            new Dictionary<TrainingStatsIndicatorType, Button>();

        private VisualTreeAsset categoryAsset;
        private VisualTreeAsset indicatorSelectButtonAsset;

        private MainWidgetIndicators indicators;
        private TrainingStatsIndicatorType current;

        private VisualElement leftPanel;
        private ScrollView scrollView;
        private Button closeButton;
        private bool shouldHideAdvancedGrade;

        /// <summary>
        /// Reload uses scrollView and the two template assets, which LoadViews assigns, so Init has
        /// to run after LoadViews.
        /// </summary>
        public void Init(MainWidgetIndicators newIndicators, TrainingStatsIndicatorType currentIndicator,
            bool hideAdvancedGrade = false)
        {
            indicators = newIndicators;
            current = currentIndicator;
            shouldHideAdvancedGrade = hideAdvancedGrade;

            Reload();
            Refresh();
        }

        private void Reload()
        {
            var categories = indicators.IndicatorsByCategory;

            scrollView.Clear();

            foreach (var (categoryName, categoryIndicators) in categories)
            {
                var cloned = categoryAsset.CloneTree();
                cloned.AssertQ<Label>("CategoryHeader").text = categoryName;

                var indicatorCategoryRoot = cloned.AssertQ("CategoryIndicators");
                indicatorCategoryRoot.Clear();

                foreach (var indicatorType in categoryIndicators)
                {
                    // When hideAdvancedGrade was passed to Init, AdvancedGrade gets no button at
                    // all, so it never enters indicatorButtons and never gets the "current" class.
                    if (shouldHideAdvancedGrade && indicatorType == TrainingStatsIndicatorType.AdvancedGrade)
                        continue;

                    var buttonCloned = indicatorSelectButtonAsset.CloneTree();
                    var button = buttonCloned.AssertQ<Button>();

                    button.AssertQ<Label>("IndicatorName").text = MainWidgetIndicators.GetIndicatorName(indicatorType);
                    // The template's "Content" placeholder is dropped and replaced by the real
                    // indicator's root, which is added below.
                    button.AssertQ("Content").RemoveFromHierarchy();

                    button.DeactivateChildrenPicking();
                    button.Clicked(() => ItemClicked(indicatorType));

                    indicatorButtons.Add(indicatorType, button);

                    var indicator = indicators.CreateIndicator(indicatorType);
                    // The indicator is filled with mock values in the screen's UnitSystem, so it
                    // shows a sample rather than live data.
                    indicators.UpdateMockIndicator(indicator, UnitSystem);

                    // flexShrink 0 keeps the indicator at its natural size inside the button
                    // instead of letting it be squeezed.
                    indicator.Root.style.flexShrink = 0;

                    button.Add(indicator.Root);
                    indicatorCategoryRoot.Add(buttonCloned);
                }

                scrollView.Add(cloned);
            }

            ReScan();
        }

        private void Refresh()
        {
            foreach (var (indicatorType, button) in indicatorButtons)
            {
                // Only the button whose type equals current gets "current". If current is a hidden
                // or missing type, no button is marked.
                button.EnableInClassList("current", indicatorType == current);
            }
        }

        // ------------- services ------------------- //

        protected override void LoadViews()
        {
            base.LoadViews();

            leftPanel = root.AssertQ("LeftPanel");
            closeButton = root.AssertQ<Button>("CloseButton");
            scrollView = root.AssertQ<ScrollView>();

            // The category and button templates come from elements in the layout; the scroll view
            // is then cleared so those placeholders are not shown as entries.
            var templateBase = root.AssertQ("IndicatorCategory");
            categoryAsset = templateBase.GetTemplate();
            indicatorSelectButtonAsset = templateBase.Q("IndicatorSelectButton").GetTemplate();

            scrollView.Clear();

            // A click on the left panel, outside the menu, closes the screen, the same as the
            // close button and Escape.
            leftPanel.AddManipulator(new Clickable(Close));
            closeButton.Clicked(Close);
        }

        protected override void SetUpNavigation(UitkNavigation navigationToSet)
        {
            // Focus starts on the close button. Down from it goes to one of the indicator buttons,
            // and every indicator button can move in any direction to another indicator button. Up
            // also allows the close button as a target.
            navigationToSet.Default = closeButton;

            var all = scrollView.Query<Button>().ToList();
            var indicatorsElements = all.Cast<VisualElement>().ToArray();

            closeButton.Navigation(navigationToSet)
                .Down(indicatorsElements.OneOf());

            all.ForEach(x => x
                .Navigation(navigationToSet)
                .Up(indicatorsElements.OneOf(), closeButton)
                .Down(indicatorsElements.OneOf())
                .Left(indicatorsElements.OneOf())
                .Right(indicatorsElements.OneOf()));
        }

        private void ItemClicked(TrainingStatsIndicatorType type)
        {
            // Clicking the already current indicator does nothing, so OnChanged only fires on a
            // real change.
            if (type == current)
                return;

            current = type;

            Refresh();

            OnChanged?.Invoke(type);
        }

        // ------------- overrides ------------------- //

        public override void OnEscape()
        {
            Close();
        }
    }
}
