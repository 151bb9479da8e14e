/*
 * Drives the pre-ride settings overlay built on UI Toolkit. LoadViews looks up the named elements,
 * binds each button and toggle to a RideSettingsScreenController method with an analytics id, and
 * starts with a spinner showing and the scroll view hidden. Set passes the route view model to the
 * controller and names the screen's analytics after the route. Refresh swaps the spinner for the
 * scroll view and copies controller.RideSettings into the labels, toggles and button states,
 * showing only the sections that fit the route kind. Scroll and layout changes update a class on
 * the bottom gradient.
 */
using System.Linq;
using Caliburn.Micro;
using Sydenor.Backend.Route.Model;
using Sydenor.Backend.User;
using Sydenor.Backend.User.Settings;
using Sydenor.UI.Common.ScreenSystem;
using Sydenor.UI.Route.RideSettings;
using Sydenor.UI.UIToolkit.Common;
using Sydenor.UI.UIToolkit.Common.Elements;
using Sydenor.UI.UIToolkit.Common.Elements.Utils;
using PeldaRia.Analytics.Common;
using PeldaRia.Analytics.Model;
using PeldaRia.Utils.Formatters;
using UnityEngine.UIElements;

namespace Sydenor.UI.UIToolkit.RideSettings {
    public class RideSettingsScreen : UitkScreen, IScaling<DashboardScaling> {
        public override string AnalyticName => "ride-settings";
        protected override bool ApplySafeRightOffset => true;

        private VisualElement backdrop;
        private Button closeButton;
        private Button helpButton;
        private Button startRideButton;
        private Button resetButton;

        private LoadingSpinner loadingSpinner;

        private ScrollView scrollView;
        private VisualElement bottomGradient;

        private VisualElement pacePartnersSection;
        private Label pacePartnersValueLabel;
        private Button manageRidePartnersButton;
        private VisualElement ridePartnersNewIndicator;

        private VisualElement ghostRidersSection;
        private Label ghostRidersValueLabel;
        private Button increaseGhostRidersButton;
        private Button decreaseGhostRidersButton;

        private Label realityLevelValueLabel;
        private Button increaseRealityLevelButton;
        private Button decreaseRealityLevelButton;
        private VisualElement realityLevelWarning;

        private VisualElement draftingSection;
        private Toggle draftingToggle;

        private VisualElement routeSegmentsSection;
        private Toggle autoPauseToggle;
        private Toggle routeSegmentsToggle;
        private Toggle warmupCooldownToggle;

        private VisualElement personalRecordSection;
        private Label personalRecordValueLabel;
        private Toggle personalRecordToggle;

        private RideSettingsScreenController controller;
        private IUserSettingsManager userSettingsManager;

        protected override UitkScreenController CreateController()
        {
            // The controller is kept in a field because LoadViews binds controller method groups,
            // which capture this instance, so it needs to be assigned before LoadViews runs.
            return controller = gameObject.AddComponent<RideSettingsScreenController>();
        }

        protected override void Awake()
        {
            base.Awake();
            IsOverlayScreen = true;
            userSettingsManager = IoC.Get<IUserSettingsManager>();
        }

        public override void OnEscape() {
            // Escape is ignored while another screen is stacked above this overlay, so only the
            // topmost screen reacts.
            if (!IsOnTop) {
                return;
            }
            Close();
        }

        public void Refresh() {
            // Reverses the loading state set in LoadViews: the spinner goes away and the settings
            // list becomes visible.
            loadingSpinner.SetDisplay(false);
            scrollView.SetDisplay(true);

            pacePartnersValueLabel.text = controller.RideSettings.PartnersCount.ToString();

            var isVideo = controller.RideSettings.IsVideoRoute;
            var isArRoute = controller.RideSettings.IsArRoute;

            // Drafting and ghost riders need a route that is both video and AR, route segments
            // need only a video route, and pace partners need only an AR route.
            draftingSection.SetDisplay(isVideo && isArRoute);
            ghostRidersSection.SetDisplay(isVideo && isArRoute);
            routeSegmentsSection.SetDisplay(isVideo);
            pacePartnersSection.SetDisplay(isArRoute);

            // Controls inside hidden sections are not updated, so they keep whatever values they
            // last had.
            if (isVideo && isArRoute) {
                draftingToggle.SetValueWithoutNotify(controller.RideSettings.DraftingEnabled);
                ghostRidersValueLabel.text = controller.RideSettings.GhostRidersCount.ToString();
                // At the lowest or highest count the matching button is soft-disabled rather than
                // removed, so the row layout stays the same.
                decreaseGhostRidersButton.SetSoftEnabled(!controller.RideSettings.IsLowestGhostRidersCount);
                increaseGhostRidersButton.SetSoftEnabled(!controller.RideSettings.IsHighestGhostRidersCount);
            }

            // RealityLevel is a fraction that is scaled to a percentage, for example 0.5 is shown
            // as "50%".
            realityLevelValueLabel.text = $"{controller.RideSettings.RealityLevel * 100}%";
            realityLevelWarning.SetDisplay(controller.ShouldShowRealityLevelWarning);
            decreaseRealityLevelButton.SetSoftEnabled(!controller.RideSettings.IsLowestRealityLevel);
            increaseRealityLevelButton.SetSoftEnabled(!controller.RideSettings.IsHighestRealityLevel);
            // SetValueWithoutNotify keeps these updates from firing the Toggled callbacks, which
            // would call back into the controller and log analytics for a change the user did not
            // make.
            autoPauseToggle.SetValueWithoutNotify(controller.RideSettings.AutopauseEnabled);
            routeSegmentsToggle.SetValueWithoutNotify(controller.RideSettings.RouteSegmentsEnabled);
            warmupCooldownToggle.SetValueWithoutNotify(controller.RideSettings.WarmupCooldownEnabled);

            // A record of zero seconds counts as none, so the section only appears on a video
            // route with a positive recorded time.
            var personalRecordEnabled = controller.RideSettings.PersonalRecord.TotalSeconds > 0 && isVideo;
            personalRecordSection.SetDisplay(personalRecordEnabled);
            if (personalRecordEnabled) {
                personalRecordValueLabel.text =
                    TimeFormatter.Format(controller.RideSettings.PersonalRecord.TotalSeconds,
                        TimeFormat.Style1);
                personalRecordToggle.SetValueWithoutNotify(controller.RideSettings.PersonalRecordComparisonEnabled);
            }

            // The new indicator stays visible until the remote settings report the
            // "pace-partners-discovered" flag as true.
            var ridePartnerFlag = userSettingsManager.GetRemoteSettings().IsFlagTrue("pace-partners-discovered");
            ridePartnersNewIndicator.SetDisplay(!ridePartnerFlag);
        }

        protected override void LoadViews()
        {
            base.LoadViews();

            backdrop = root.AssertQ("Backdrop");
            // Clicking the backdrop outside the panel closes the screen, just like the close
            // button.
            backdrop.Clicked(Close);

            closeButton = root.AssertQ<Button>("CloseButton");
            closeButton.Clicked(Close, "closebutton");

            helpButton = root.AssertQ<Button>("HelpButton");
            helpButton.Clicked(() => controller.ShowHelpScreen(), "helpbutton");

            bottomGradient = root.AssertQ("Gradient");
            scrollView = root.AssertQ<ScrollView>("ScrollView");
            // The list stays hidden behind the spinner until Refresh has data to show.
            scrollView.SetDisplay(false);

            loadingSpinner = root.AssertQ<LoadingSpinner>("LoadingSpinner");
            loadingSpinner.SetDisplay(true);

            // Each section's children are looked up inside that section, which lets several
            // sections reuse the same child names such as "Value", "PlusButton" and "Toggle".
            ghostRidersSection = scrollView.AssertQ("GhostRiders");
            ghostRidersValueLabel = ghostRidersSection.AssertQ<Label>("Value");
            increaseGhostRidersButton = ghostRidersSection.AssertQ<Button>("PlusButton");
            increaseGhostRidersButton.Clicked(controller.IncreaseGhostRidersCount, "ghost-riders/increase");
            decreaseGhostRidersButton = ghostRidersSection.AssertQ<Button>("MinusButton");
            decreaseGhostRidersButton.Clicked(controller.DecreaseGhostRidersCount, "ghost-riders/decrease");

            pacePartnersSection = scrollView.AssertQ("PacePartners");
            pacePartnersValueLabel = pacePartnersSection.AssertQ<Label>("Value");
            ridePartnersNewIndicator = pacePartnersSection.AssertQ("NewIndicator");
            manageRidePartnersButton = pacePartnersSection.AssertQ<Button>("ManageButton");
            manageRidePartnersButton.Clicked(controller.ShowRidePartnersScreen, "ride-partners/pre-ride-management");

            var realityLevelElement = scrollView.AssertQ("RealityLevel");
            realityLevelValueLabel = realityLevelElement.AssertQ<Label>("Value");
            increaseRealityLevelButton = realityLevelElement.AssertQ<Button>("PlusButton");
            increaseRealityLevelButton.Clicked(controller.IncreaseRealityLevel, "reality-level/increase");
            decreaseRealityLevelButton = realityLevelElement.AssertQ<Button>("MinusButton");
            decreaseRealityLevelButton.Clicked(controller.DecreaseRealityLevel, "reality-level/decrease");
            // The warning is looked up under the scroll view, not under the reality-level element,
            // so it is a sibling of that row.
            realityLevelWarning = scrollView.AssertQ("RealityLevelWarning");

            draftingSection = scrollView.AssertQ("Drafting");
            draftingToggle = draftingSection.AssertQ<Toggle>("Toggle");
            draftingToggle.Toggled((value) => controller.ToggleDrafting(value), "drafting");

            routeSegmentsSection = scrollView.AssertQ("RouteSegments");
            // Autopause and warmup/cooldown keep no section field, so Refresh never hides them.
            autoPauseToggle = scrollView.AssertQ("Autopause").AssertQ<Toggle>("Toggle");
            autoPauseToggle.Toggled((value) => controller.ToggleAutopause(value), "auto-pause");
            routeSegmentsToggle = routeSegmentsSection.AssertQ<Toggle>("Toggle");
            routeSegmentsToggle.Toggled((value) => controller.ToggleRouteSegments(value), "route-segments");
            warmupCooldownToggle = scrollView.AssertQ("WarmupCooldown").AssertQ<Toggle>("Toggle");
            warmupCooldownToggle.Toggled((value) => controller.ToggleWarmupCooldown(value), "warmup-cooldown");

            personalRecordSection = scrollView.AssertQ("PersonalRecord");
            personalRecordValueLabel = personalRecordSection.AssertQ<Label>("Value");
            personalRecordToggle = personalRecordSection.AssertQ<Toggle>("Toggle");
            personalRecordToggle.Toggled((value) => controller.TogglePersonalRecordComparison(value), "personal-record");

            // Running OnScroll on layout changes as well as on scrolling keeps the gradient
            // correct when the content resizes without any scrolling, for example when Refresh
            // shows or hides sections.
            scrollView.verticalScroller.valueChanged += (_) => OnScroll();
            scrollView.RegisterCallback<GeometryChangedEvent>((_) => OnScroll());

            startRideButton = root.AssertQ<Button>("StartButton");
            startRideButton.Clicked(controller.StartRide, "ridebutton");

            resetButton = root.AssertQ<Button>("ResetButton");
            resetButton.Clicked(() => controller.Reset(), "resetbutton");

            ReScan();
        }

        protected override void SetUpNavigation(UitkNavigation navigationToSet) {
            base.SetUpNavigation(navigationToSet);

            // The close button gets focus by default when navigation starts.
            navigation.Default = closeButton;

            // Every focusable element first has all four directions pointed at root, and only the
            // links set below between the close, help and manage buttons override that.
            foreach (var visualElement in root.Query().Where(x => x.focusable).ToList()) {
                visualElement.Navigation(navigation).Left(root).Right(root).Up(root).Down(root);
            }

            // Close and help point at each other horizontally, and help leads down into the list
            // at the manage partners button.
            closeButton
                .Navigation(navigationToSet)
                .Left(helpButton);

            helpButton
                .Navigation(navigationToSet)
                .Right(closeButton)
                .Down(manageRidePartnersButton);
        }

        public void Set(RouteButtonsViewModel data, bool asLongTermChallenge = false)
        {
            // asLongTermChallenge is only passed through to the controller, and this screen does
            // not use it.
            controller.Set(data, asLongTermChallenge);
            // The route id is added to the analytics name, so a route with Id 42 is reported as
            // "ride-settings/42".
            ScreenAnalytics = new BasicAddressableViewAnalyticsData($"{AnalyticName}/{data.Id}", AnalyticsComponentType.Screen);
        }

        private void OnScroll() {
            // This is the distance still left to scroll. For example, with content 1200 tall, a
            // viewport 800 tall and an offset of 399.5, it is 0.5, so the view counts as at the
            // bottom. Content shorter than the viewport gives a negative value, which also counts
            // as at the bottom.
            var atBottom = scrollView.contentContainer.layout.height - scrollView.contentRect.height -
                           scrollView.scrollOffset.y < 1;
            // The "top-separator" class is on while the view is at the bottom and off everywhere
            // else.
            bottomGradient.EnableInClassList("top-separator", atBottom);
        }
    }
}
