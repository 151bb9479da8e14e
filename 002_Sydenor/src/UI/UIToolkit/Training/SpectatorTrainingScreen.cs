/*
 * Builds the spectator ride screen from the UI document and feeds it. LoadViews creates the time
 * and main widgets and hides the no-rider notice. Init hands the widgets the settings and route,
 * and relies on LoadViews having created them. SetNewTraining gives the time widget the running
 * training, and FollowRider switches the rider the main widget shows.
 */
using System.Collections.Generic;
using Sydenor.Backend.Career;
using Sydenor.Backend.Network;
using Sydenor.Backend.Route.Detail;
using Sydenor.Backend.Training;
using Sydenor.Backend.Training.Customization;
using Sydenor.Backend.Training.Riders;
using Sydenor.Backend.Training.Settings;
using Sydenor.UI.Spectator;
using Sydenor.UI.UIToolkit.Common.Elements.Utils;
using Sydenor.UI.UIToolkit.Training.Main;
using Sydenor.UI.UIToolkit.Training.Time;
using UnityEngine;
using UnityEngine.UIElements;

namespace Sydenor.UI.UIToolkit.Training
{
    /// <summary>
    /// UI Toolkit screen for watching a ride: the ride time and the followed rider's values, and a
    /// notice while no rider is there to follow.
    /// </summary>
    public class SpectatorTrainingScreen : TrainingScreen
    {
        /// <summary>
        /// Handed to the main widget when LoadViews builds it.
        /// </summary>
        [SerializeField] private MainWidgetIndicators mainWidgetIndicators;

        public override string AnalyticName => "spectator";

        private TimeWidget timeWidget;
        private MainWidget mainWidget;
        private VisualElement noRiderInfo;

        public void Init(TrainingScreenSettings settings, RidersUpdateResolver updateResolver, NetworkControllerWatch networkController,
            CareerManager careerManager, List<RouteSplitData> splits, IRideScreenCustomizationManager customizationManager)
        {
            trainingScreenSettings = settings;
            timeWidget.Init(settings);
            // The main widget is set up in its Watch variant for the settings' route.
            mainWidget.Init(RideScreenVariant.Watch, settings.Route);
        }

        public override void SetNewTraining(IRealRiderTraining<BaseRouteRider> training)
        {
            timeWidget.SetTraining(training);
            // A training now exists, so the training UI is marked active; LoadViews left it
            // inactive.
            UpdateWidgetVisibility(false);
        }

        public void FollowRider(SydenorRider rider) => mainWidget.SetRider(rider);

        /// <summary>
        /// Null-conditional because the notice is looked up with Q rather than AssertQ and may be
        /// absent.
        /// </summary>
        public void HandleNoRiderDialog(bool noRider) => noRiderInfo?.SetDisplay(noRider);

        protected override UitkScreenController CreateController() =>
            baseController = gameObject.AddComponent<SpectatorScreenController>();

        protected override void LoadViews()
        {
            base.LoadViews();
            timeWidget = new TimeWidget(root.AssertQ("TimeWidget"));
            mainWidget = new MainWidget(root.AssertQ("MainWidget"), mainWidgetIndicators);
            // Optional element: Q returns null instead of asserting when it is missing.
            noRiderInfo = root.Q("NoRiderInfo");
            noRiderInfo?.SetDisplay(false);
            // No training exists yet, so the widgets start in their inactive state.
            UpdateWidgetVisibility(true);
        }
    }
}
