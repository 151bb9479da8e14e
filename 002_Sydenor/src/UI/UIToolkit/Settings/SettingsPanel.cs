/*
 * Hosts the settings screen: a toggle-button switch picks one of four sections (app, ride,
 * graphics, dev), and an optional side panel shows a hint for the item the user hovers or focuses.
 * The constructor wires the switch and creates the sections, initialising each with the shared
 * SettingsController. When hints are enabled, it routes each section's item selection into
 * SelectedItem, whose setter shows or hides the hint. Set applies training settings and decides
 * whether the graphics tab is available, while the dev tab depends on controller.ShowDevSection.
 * Section changes hide the hint and ask the owner to rebuild navigation through UpdateNavigation.
 */
using System;
using Sydenor.Backend.Settings;
using Sydenor.Backend.Training.Settings;
using Sydenor.UI.UIToolkit.Common;
using Sydenor.UI.UIToolkit.Common.Elements;
using Sydenor.UI.UIToolkit.Common.Elements.Image;
using Sydenor.UI.UIToolkit.Common.Elements.Utils;
using UnityEngine;
using UnityEngine.UIElements;

namespace Sydenor.UI.UIToolkit.Settings
{
    public class SettingsPanel : UitkTemplateScript
    {
        /// <summary>
        /// Values are the button positions inside the switch and the bit index used by
        /// SetActiveSection.
        /// </summary>
        private enum SettingsSection
        {
            App = 0,
            Ride = 1,
            Graphics = 2,
            Dev = 3
        }

        private const string HoveredItemUssClass = "hovered";

        /// <summary>
        /// Setting this also forwards the callback to the ride section, so that section can request
        /// a navigation rebuild itself.
        /// </summary>
        public Action UpdateNavigation
        {
            get => updateNavigation;

            set
            {
                updateNavigation = value;
                rideSection.UpdateNavigation = value;
            }
        }

        /// <summary>
        /// Item element paired with its settings type. Tuple equality compares both items, so
        /// reselecting the same element with the same type does nothing. The hovered class is
        /// removed from the old item here, but ShowHint adds it to the new one only when hint data
        /// exists.
        /// </summary>
        public Tuple<VisualElement, SettingsType> SelectedItem
        {
            get => selectedItem;

            set
            {
                if (Equals(selectedItem, value))
                {
                    return;
                }

                selectedItem?.Item1.RemoveFromClassList(HoveredItemUssClass);
                selectedItem = value;

                if (selectedItem != null)
                {
                    ShowHint();
                }
                else
                {
                    HideHint();
                }
            }
        }

        private readonly ToggleButtonGroup sectionSwitch;
        private readonly Button backButton;
        private readonly GeneralSection generalSection;
        private readonly RideSection rideSection;
        private readonly GraphicsSection graphicsSection;
        private readonly DevSection devSection;

        private readonly ScrollView hintsScrollView;
        private readonly VisualElement hintsContainer;
        private readonly Label hintsTitle;
        private readonly Label hintsDescription;
        private readonly BasicRemoteImage hintsImage;

        private readonly SettingsController controller;
        /// <summary>
        /// Kept in sync by Set; ToggleSection and GetActiveSection skip the graphics tab while this
        /// is false.
        /// </summary>
        private bool showGraphicsSection = true;
        private Action updateNavigation;
        private readonly bool canShowHints;

        private Tuple<VisualElement, SettingsType> selectedItem;

        public SettingsPanel(VisualElement root, SettingsController controller, Action onBackButtonClicked = null,
            bool showHints = false) : base(root)
        {
            this.controller = controller;
            var content = root.Q("Content");
            backButton = root.AssertQ<Button>("BackButton");
            // The back button appears only when a handler is given.
            backButton.SetDisplay(onBackButtonClicked != null);
            backButton.Clicked(() => onBackButtonClicked?.Invoke());
            hintsScrollView = root.AssertQ<ScrollView>("HintsScrollView");
            hintsContainer = hintsScrollView.AssertQ("HintsContainer");
            hintsTitle = hintsContainer.AssertQ<Label>("Title");
            hintsDescription = hintsContainer.AssertQ<Label>("Description");
            hintsImage = hintsContainer.AssertQ<BasicRemoteImage>("Image");

            generalSection = new GeneralSection(root.AssertQ("GeneralSection"));
            rideSection = new RideSection(root.AssertQ("RideSection"));
            graphicsSection = new GraphicsSection(root.AssertQ("GraphicsSection"));
            devSection = new DevSection(root.AssertQ("DevSection"));
            sectionSwitch = root.AssertQ<ToggleButtonGroup>("Switch");
            sectionSwitch.RegisterValueChangedCallback(evt => OnSectionSwitchChanged(evt.newValue));
            sectionSwitch.EnableInClassList("show-dev-section", controller.ShowDevSection);

            // Starts on the app section; Set later moves to the ride section.
            SetActiveSection(SettingsSection.App);

            generalSection.Init(controller);
            rideSection.Init(controller);
            graphicsSection.Init(controller);
            devSection.Init(controller);

            // The switch keeps focus itself instead of handing it to a child button, and a submit
            // on it cycles to the next section through ToggleSection.
            sectionSwitch.delegatesFocus = false;

            sectionSwitch.RegisterCallback<NavigationSubmitEvent>(
                (evt) =>
                {
                    ToggleSection();
                    // Stops the submit from also reaching ancestor elements.
                    evt.StopPropagation();
                }, TrickleDown.NoTrickleDown);

            canShowHints = showHints;
            content.EnableInClassList("hide-hint", !canShowHints);

            // Only three sections report item selection; the dev section never drives the hint
            // panel.
            if (canShowHints)
            {
                hintsContainer.visible = false;
                generalSection.OnItemSelected = (item, type) => SelectedItem = new Tuple<VisualElement, SettingsType>(item, type);
                rideSection.OnItemSelected = (item, type) => SelectedItem = new Tuple<VisualElement, SettingsType>(item, type);
                graphicsSection.OnItemSelected = (item, type) => SelectedItem = new Tuple<VisualElement, SettingsType>(item, type);
            }
        }

        /// <summary>
        /// The graphics tab is shown only for video routes outside focus mode, and the focus-mode
        /// class lets styles adjust for the missing tab. Ends by switching to the ride section.
        /// </summary>
        public void Set(TrainingScreenSettings settings, bool realityLevelModified = false)
        {
            generalSection.Set(settings);
            rideSection.Set(settings, realityLevelModified);
            showGraphicsSection = settings.IsVideoRoute && !settings.FocusMode;
            sectionSwitch.AssertQ<Button>("Graphics").SetDisplay(showGraphicsSection);
            sectionSwitch.EnableInClassList("focus-mode", !showGraphicsSection);
            SetActiveSection(SettingsSection.Ride);
        }

        /// <summary>
        /// Re-reads values into the general, ride and graphics sections; the dev section is not
        /// refreshed here.
        /// </summary>
        public void Refresh()
        {
            generalSection.SetItemValues();
            rideSection.SetItemValues();
            graphicsSection.SetItemValues();
        }

        /// <summary>
        /// The chain runs back button, then switch, then the first focusable element shown in the
        /// active section. The section then links its own elements, with the switch as their way
        /// back. With the back button hidden, the switch has no up target.
        /// </summary>
        public void NestedNavigation(UitkNavigation navigation, UitkNavigation.NavTarget up = default, UitkNavigation.NavTarget down = default, UitkNavigation.NavTarget left = default,
            UitkNavigation.NavTarget right = default)
        {
            if (backButton.GetDisplay())
            {
                backButton.Navigation(navigation).Down(sectionSwitch);
            }

            var activeSectionElement = GetActiveSectionElement();
            sectionSwitch.Navigation(navigation).Left(left).Right(right)
                .Up(backButton.GetDisplay() ? backButton : null)
                .Down(activeSectionElement.Root.Query().Where(x => x.focusable && x.GetDisplayInHierarchy()).First());

            activeSectionElement.AutoNestedNavigation(navigation, sectionSwitch);
        }

        /// <summary>
        /// Cycles App, Ride, Graphics, Dev and back to App, skipping unavailable tabs. Example:
        /// with graphics hidden and dev shown, Ride goes to Dev; with both hidden, Ride goes to
        /// App.
        /// </summary>
        private void ToggleSection()
        {
            var nextSection = GetActiveSection() switch
            {
                SettingsSection.App => SettingsSection.Ride,
                SettingsSection.Ride => showGraphicsSection ?
                    SettingsSection.Graphics :
                    (!showGraphicsSection && controller.ShowDevSection) ? SettingsSection.Dev : SettingsSection.App,
                SettingsSection.Graphics => controller.ShowDevSection ? SettingsSection.Dev : SettingsSection.App,
                _ => SettingsSection.App
            };
            SetActiveSection(nextSection);
        }

        /// <summary>
        /// The first set flag wins, in enum order. Graphics and dev flags count only when their
        /// tabs are available, and no set flag falls back to App.
        /// </summary>
        private SettingsSection GetActiveSection()
        {
            var state = sectionSwitch.value;

            if (state[0])
            {
                return SettingsSection.App;
            }

            if (state[1])
            {
                return SettingsSection.Ride;
            }

            if (showGraphicsSection && state[2])
            {
                return SettingsSection.Graphics;
            }

            if (controller.ShowDevSection && state[3])
            {
                return SettingsSection.Dev;
            }

            return SettingsSection.App;
        }

        private Sydenor.UI.UIToolkit.Settings.SettingsSection GetActiveSectionElement()
        {
            return GetActiveSection() switch
            {
                SettingsSection.App => generalSection,
                SettingsSection.Ride => rideSection,
                SettingsSection.Graphics => graphicsSection,
                SettingsSection.Dev => devSection,
                _ => generalSection
            };
        }

        /// <summary>
        /// Builds a one-hot state: the bit at the section's index is set, and the length is 4 with
        /// the dev tab or 3 without. Example: Ride gives 1 &lt;&lt; 1 = 2, so only the second
        /// button is on.
        /// </summary>
        private void SetActiveSection(SettingsSection section)
        {
            sectionSwitch.value = new ToggleButtonGroupState((ulong)(1 << (int)section), controller.ShowDevSection ? 4 : 3);
        }

        private void OnSectionSwitchChanged(ToggleButtonGroupState state)
        {
            generalSection.SetDisplay(state[(int)SettingsSection.App]);
            rideSection.SetDisplay(state[(int)SettingsSection.Ride]);
            graphicsSection.SetDisplay(state[(int)SettingsSection.Graphics]);
            // ShowDevSection is checked first, so the fourth flag is read only when the group has
            // four buttons.
            devSection.SetDisplay(controller.ShowDevSection && state[3]);

            // The visible section changed, so the hint is cleared and the owner rebuilds
            // navigation.
            SelectedItem = null;
            UpdateNavigation?.Invoke();
        }

        /// <summary>
        /// Does nothing when hints are off or the controller has no hint for the type, leaving the
        /// panel unchanged.
        /// </summary>
        private void ShowHint()
        {
            if (!canShowHints || !controller.HintsData.TryGetValue(selectedItem.Item2, out var hintData))
            {
                return;
            }

            selectedItem.Item1.AddToClassList(HoveredItemUssClass);
            hintsTitle.text = hintData.Title.ToUpper();
            hintsDescription.text = hintData.Description;
            hintsImage.SetDisplay(hintData.ImageUrl != null);
            hintsImage.Url = hintData.ImageUrl;
            hintsContainer.visible = true;
            // Scrolls back to the top, so a new hint doesn't start at an earlier scroll position.
            hintsScrollView.scrollOffset = Vector2.zero;
        }

        private void HideHint()
        {
            hintsTitle.text = "";
            hintsDescription.text = "";
            hintsImage.SetDisplay(false);
            hintsContainer.visible = false;
        }
    }
}
