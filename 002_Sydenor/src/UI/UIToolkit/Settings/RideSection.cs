/*
 * Manages the in-ride options for pace partners, ghost riders, reality level, camera distance,
 * hiding other riders and route segments. The constructor finds every control and sets the default
 * visibility. Init attaches the handlers and fills the values from the controller. Set then shows
 * only the rows that fit the current training and chooses how reality level can be edited. How
 * reality level is displayed depends on three flags shared by the click handlers and
 * UpdateRealityLevel, so Init has to run before Set.
 */
using Sydenor.UI.Training.Settings;
using System.Linq;
using Sydenor.Backend.Settings;
using Sydenor.Backend.Training.Settings;
using Sydenor.Backend.User;
using Sydenor.Backend.User.Settings;
using Sydenor.UI.UIToolkit.Common.Analytics;
using Sydenor.UI.UIToolkit.Common.Elements;
using Sydenor.UI.UIToolkit.Common.Elements.Utils;
using UnityEngine.UIElements;
using VisualElementExtensions = Sydenor.UI.UIToolkit.Common.Elements.Utils.VisualElementExtensions;

namespace Sydenor.UI.UIToolkit.Settings
{
    public class RideSection : SettingsSection
    {
		private readonly Label pacePartnersValueLabel;
		private readonly Button editPacePartnersButton;

		private readonly Label ghostRidersValueLabel;
		private readonly Button increaseGhostRidersButton;
		private readonly Button decreaseGhostRidersButton;

		private readonly Label realityLevelValueLabel;
		private readonly Button changeRealityLevelButton;
		private readonly VisualElement adjustRealityLevelContainer;
		private readonly Button increaseRealityLevelButton;
		private readonly Button decreaseRealityLevelButton;
		private readonly VisualElement realityLevelWarning;
		private readonly VisualElement realityLevelChangedInfo;

		private readonly Button cameraDistanceButton;

		private readonly Toggle hideOthersToggle;
		private readonly Toggle routeSegmentsToggle;

        /// <summary>
        /// When true, UpdateRealityLevel shows the changed info and hides the warning.
        /// </summary>
        private bool realityLevelChangedMidRide;
        /// <summary>
        /// The reality level button handlers read this at click time, not when they are attached.
        /// </summary>
        private bool realityLevelButtonsMidRide;
        /// <summary>
        /// During long-term challenge stages, UpdateRealityLevel shows neither the reality level
        /// warning nor the changed info.
        /// </summary>
        private bool openedAsLongTermChallengeStage;
        private string analyticsName;

		public RideSection(VisualElement root) : base(root)
		{
			var pacePartners = VisualElementExtensions.AssertQ(root, "PacePartners");
			pacePartnersValueLabel = VisualElementExtensions.AssertQ<Label>(pacePartners, "Value");
			editPacePartnersButton = VisualElementExtensions.AssertQ<Button>(pacePartners, "ManageButton");
			// Pace partners stay hidden until Set decides whether the ride allows them.
			VisualElementExtensions.SetDisplay(pacePartners, false);

			var ghostRiders = VisualElementExtensions.AssertQ(root, "GhostRiders");
			ghostRidersValueLabel = VisualElementExtensions.AssertQ<Label>(ghostRiders, "Value");
			increaseGhostRidersButton = VisualElementExtensions.AssertQ<Button>(ghostRiders, "PlusButton");
			decreaseGhostRidersButton = VisualElementExtensions.AssertQ<Button>(ghostRiders, "MinusButton");

			var realityLevel = VisualElementExtensions.AssertQ(root, "RealityLevel");
			realityLevelValueLabel = VisualElementExtensions.AssertQ<Label>(realityLevel, "Value");
			adjustRealityLevelContainer = VisualElementExtensions.AssertQ(realityLevel, "AdjustButtons");
			changeRealityLevelButton = VisualElementExtensions.AssertQ<Button>(realityLevel, "ChangeButton");
			increaseRealityLevelButton = VisualElementExtensions.AssertQ<Button>(adjustRealityLevelContainer, "PlusButton");
			decreaseRealityLevelButton = VisualElementExtensions.AssertQ<Button>(adjustRealityLevelContainer, "MinusButton");
			realityLevelWarning = VisualElementExtensions.AssertQ(root, "RealityLevelWarning");
			realityLevelChangedInfo = VisualElementExtensions.AssertQ(root, "RealityLevelChangedInfo");
			// The default layout shows the adjust buttons and hides the change button.
			// SetRealityLevelSection may swap them.
			VisualElementExtensions.SetDisplay(adjustRealityLevelContainer, true);
			VisualElementExtensions.SetDisplay(changeRealityLevelButton, false);

			cameraDistanceButton = VisualElementExtensions.AssertQ<Button>(root, "CameraDistanceButton");

			hideOthersToggle = VisualElementExtensions.AssertQ<Toggle>(root, "HideOthersToggle");
			routeSegmentsToggle = VisualElementExtensions.AssertQ<Toggle>(root, "RouteSegmentsToggle");
		}

		public override void Init(SettingsController controller)
		{
			base.Init(controller);

            analyticsName = "dashboard-menu"; // Should be overridden by Set() before showing

			editPacePartnersButton.Clicked(controller.ShowRidePartnersManagementInRideScreen, "ride-partners/in-ride-management");
			increaseGhostRidersButton.Clicked(() =>
			{
				controller.UpdateGhostRidersCount(true);
				// Re-reading the count after each press keeps the label and the plus and minus
				// states in step with the controller.
				UpdateGhostRiders();
			});
			decreaseGhostRidersButton.Clicked(() =>
			{
				controller.UpdateGhostRidersCount(false);
				UpdateGhostRiders();
			});

			// These handlers record a change as not mid-ride until SetRealityLevelSection marks
			// later changes as mid-ride.
			increaseRealityLevelButton.Clicked(() => OnRealityLevelButtonClicked(true, realityLevelButtonsMidRide));
			decreaseRealityLevelButton.Clicked(() => OnRealityLevelButtonClicked(false, realityLevelButtonsMidRide));

			SetItemValues();
			cameraDistanceButton.Clicked(() => OpenCameraDistanceDropdown(cameraDistanceButton));
			hideOthersToggle.Toggled(UpdateHideNetRiders);
			routeSegmentsToggle.RegisterValueChangedCallback(evt => controller.UpdateRouteSegmentsEnabled(evt.newValue));
		}

		public void SetItemValues()
		{
			UpdatePacePartners();
			UpdateGhostRiders();
			UpdateRealityLevel();
			// The camera distance enum is cast to a position in the item list, so the item order
			// must match the enum's values.
			cameraDistanceButton.text = controller.GetRiderCameraDistanceItems.ElementAt((int)controller.UserSettingsDataRemote.RiderCameraDistance).ToUpper();
			// SetValueWithoutNotify sends no change event, so syncing the toggles does not trigger
			// the change handlers attached in Init.
			hideOthersToggle.SetValueWithoutNotify(controller.UserSettingsDataLocal.HideNetRiders);
			routeSegmentsToggle.SetValueWithoutNotify(controller.UserSettingsDataRemote.RouteSegmentsEnabled);
		}

		protected override void InitOnHoverHints()
        {
			OnItemHover(Root.AssertQ("GhostRiders"), SettingsType.GhostRiders);
			OnItemHover(Root.AssertQ("RealityLevel"), SettingsType.RealityLevel);
			OnItemHover(Root.AssertQ("CameraDistance"), SettingsType.CameraDistance);
			OnItemHover(Root.AssertQ("HideOthers"), SettingsType.HideOthers);
			OnItemHover(Root.AssertQ("RouteSegments"), SettingsType.RouteSegments);
		}

		/// <summary>
        /// Sets setting buttons visibility and availability and initializes reality level buttons based on training data.
        /// </summary>
        /// <param name="settings">Data of training screen.</param>
        public void Set(TrainingScreenSettings settings, bool realityLevelModified)
        {
            // Replaces the default analytics name, so the hide-others event is reported under the
            // activity training type.
            this.analyticsName = settings.ActivityTrainingType.ToString();
            
            // Show/hide settings based on training screen data
            controller.SetRoute(settings.Route);
            // Focus mode hides every row except reality level, and reality level shows only for
            // classic rides, so a classic ride in focus mode shows that row alone.
            VisualElementExtensions.SetDisplay(Root.AssertQ("PacePartners"), settings.IsClassicRide() && !settings.FocusMode && settings.IsArRoute);
            VisualElementExtensions.SetDisplay(Root.AssertQ("GhostRiders"), settings.IsClassicRide() && settings.IsArRoute && !settings.FocusMode);
            VisualElementExtensions.SetDisplay(Root.AssertQ("HideOthers"), settings.CanMultiplayer() && !settings.IsCompetitiveMode() && !settings.FocusMode); 
            VisualElementExtensions.SetDisplay(Root.AssertQ("RouteSegments"), (settings.IsClassicRide() || settings.IsRace()) && settings.IsVideoRoute && !settings.FocusMode);
            VisualElementExtensions.SetDisplay(Root.AssertQ("RealityLevel"), settings.IsClassicRide());
            VisualElementExtensions.SetDisplay(Root.AssertQ("CameraDistance"), settings.IsArRoute && !settings.FocusMode);
            
            // Stored before SetRealityLevelSection, which reads it.
            this.openedAsLongTermChallengeStage = settings.AsLongTermChallengeStage;
            // For other ride types the reality level flags keep their earlier values, and the row
            // is hidden by the rule above.
            if (settings.IsClassicRide())
            {
                SetRealityLevelSection(realityLevelModified);
            }
        }

        /// <summary>
        /// Decides which button (change level or adjust level) is displayed in reality level settings.
        /// </summary>
        /// <param name="realityLevelModified">Reality level was modified before the ride from the training plan detail.</param>
        private void SetRealityLevelSection(bool realityLevelModified)
        {
            this.realityLevelChangedMidRide = realityLevelModified;
            // A level changed before the ride, outside a long-term stage, opens straight to the
            // adjust buttons and shows the changed info instead of the warning.
            if (realityLevelModified && !this.openedAsLongTermChallengeStage)
            {
                VisualElementExtensions.SetDisplay(this.changeRealityLevelButton, false);
                VisualElementExtensions.SetDisplay(this.adjustRealityLevelContainer, true);
                VisualElementExtensions.SetDisplay(this.realityLevelWarning, false);
                VisualElementExtensions.SetDisplay(this.realityLevelChangedInfo, true);
            }
            else
            {
                // Otherwise the user must press the change button first. Pressing it reveals the
                // adjust buttons and, outside a long-term stage, the warning, then asks for a
                // navigation rescan because new elements became visible.
                VisualElementExtensions.SetDisplay(this.adjustRealityLevelContainer, false);
                VisualElementExtensions.SetDisplay(this.changeRealityLevelButton, true);
                this.changeRealityLevelButton.Clicked(() =>
                {
                    VisualElementExtensions.SetDisplay(this.changeRealityLevelButton, false);
                    VisualElementExtensions.SetDisplay(this.adjustRealityLevelContainer, true);
                    if (!this.openedAsLongTermChallengeStage)
                    {
                        VisualElementExtensions.SetDisplay(this.realityLevelWarning, true);
                    }
                    this.UpdateNavigation?.Invoke();
                });
            }

            // From here on, the handlers from Init mark each change as mid-ride.
            this.realityLevelButtonsMidRide = true;
            // Recomputes the warning and info from the flags and overrides the visibility set
            // above where they differ. For example, with no earlier change outside a long-term
            // stage, the warning shows only if the level is not the default.
            this.UpdateRealityLevel();
        }

        private void OnRealityLevelButtonClicked(bool increase, bool midRide = false)
        {
            this.controller.UpdateRealityLevel(increase);
            // After Set, midRide is true, so a press outside a long-term stage hides the warning
            // and shows the changed info. Before Set it is false, and the warning depends only on
            // whether the level is the default.
            this.realityLevelChangedMidRide = midRide;
            this.UpdateRealityLevel();
        }

        /// <summary>
        /// A missing remote settings object or pace partner array counts as zero partners, so the
        /// label reads 0.
        /// </summary>
        private void UpdatePacePartners() => pacePartnersValueLabel.text = (this.controller.UserSettingsDataRemote?.PacePartners?.Length).GetValueOrDefault().ToString();

        private void UpdateGhostRiders()
        {
            this.ghostRidersValueLabel.text = this.controller.UserSettingsDataLocal.GhostRiderCount.ToString();
            // The plus button is soft-disabled at the maximal count and the minus button at the
            // minimal count.
            this.increaseGhostRidersButton.SetSoftEnabled(!this.controller.UserSettingsDataLocal.HasMaximalGhostRiderCount());
            this.decreaseGhostRidersButton.SetSoftEnabled(!this.controller.UserSettingsDataLocal.HasMinimalGhostRiderCount());
        }

        private void UpdateRealityLevel()
        {
            // A level of 0.75 displays as 75%.
            this.realityLevelValueLabel.text = $"{this.controller.UserSettingsDataRemote.RealityLevel * 100}%";
            this.decreaseRealityLevelButton.SetSoftEnabled(!this.controller.UserSettingsDataRemote.HasMinimalRealityLevel());
            this.increaseRealityLevelButton.SetSoftEnabled(!this.controller.UserSettingsDataRemote.HasMaximalRealityLevel());
            // The warning needs a non-default level that was not changed mid-ride, outside a
            // long-term stage. The info needs a mid-ride change outside a long-term stage, so this
            // method never shows both.
            VisualElementExtensions.SetDisplay(this.realityLevelWarning, !this.openedAsLongTermChallengeStage && !this.realityLevelChangedMidRide && !this.controller.UserSettingsDataRemote.HasDefaultRealityLevel());
            VisualElementExtensions.SetDisplay(this.realityLevelChangedInfo, !this.openedAsLongTermChallengeStage && this.realityLevelChangedMidRide);
        }

        private void OpenCameraDistanceDropdown(Button button)
        {
            // Uses the same enum-to-position mapping as SetItemValues to preselect the current
            // camera distance.
            ShowDropdown(
                button, 
                controller.GetRiderCameraDistanceItems, 
                (int)controller.UserSettingsDataRemote.RiderCameraDistance, 
                i => controller.UpdateRiderCameraDistance(i));
        }

        private void UpdateHideNetRiders(bool hideNetRiders)
        {
            controller.UpdateHideNetRiders(hideNetRiders);
            
            // The analytics path joins the name from Set with the event: a training type name
            // followed by /hide-net-riders.
            this.hideOthersToggle.FireAnalytics(hideNetRiders, $"{analyticsName}/hide-net-riders");
        }
    }
}
