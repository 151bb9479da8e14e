/*
 * Builds the focus-mode ride control bar out of child widgets and wires them to the route training
 * screen. The constructor only locates elements and creates the children. Init then feeds them
 * settings, managers and callbacks taken from the controller. SetTraining later passes the running
 * training to the time widget and the lap button, which are the only children that need it.
 */
using System;
using System.Collections.Generic;
using Sydenor.Backend.Career;
using Sydenor.Backend.Career.Session;
using Sydenor.Backend.Training;
using Sydenor.Backend.Training.Customization;
using Sydenor.Backend.Training.Riders;
using Sydenor.Backend.Training.Settings;
using Sydenor.UI.ReverseTrial;
using Sydenor.UI.Training;
using Sydenor.UI.Training.Splits;
using Sydenor.UI.UIToolkit.Common.Elements;
using Sydenor.UI.UIToolkit.Common.Elements.Utils;
using Sydenor.UI.UIToolkit.Training.Career;
using Sydenor.UI.UIToolkit.Training.FreeTier;
using Sydenor.UI.UIToolkit.Training.Laps;
using Sydenor.UI.UIToolkit.Training.Pause;
using Sydenor.UI.UIToolkit.Training.Shifting;
using Sydenor.UI.UIToolkit.Training.Time;
using UnityEngine.UIElements;

namespace Sydenor.UI.UIToolkit.Training.FocusMode
{
    public class FocusModeRideControlWidget : UitkTemplateScript
    {
        private readonly TimeWidget trainingTimeWidget;
        private readonly LapButtonWidget lapButton;
        private readonly PauseButtonWidget pauseButtonWidget;

        private readonly Button menuButton;

        private readonly Label routeName;
        private readonly ShiftingWidget shiftingWidget;
        private readonly CareerWidget careerWidget;
        private readonly FreeTierFocusModeWidget freeTierWidget;

        public FocusModeRideControlWidget(VisualElement root) : base(root)
        {
            trainingTimeWidget = new TimeWidget(Root.AssertQ("TimeWidget"));

            lapButton = new LapButtonWidget(Root.AssertQ("LapButtonWidget"));
            pauseButtonWidget = new PauseButtonWidget(Root.AssertQ("PauseButtonWidget"));

            menuButton = Root.AssertQ<Button>("MenuButton");

            routeName = Root.AssertQ<Label>("RouteName");
            shiftingWidget = new ShiftingWidget(Root.AssertQ("ShiftingWidget"));
            careerWidget = new CareerWidget(Root.AssertQ("CareerWidget"));
            freeTierWidget = new FreeTierFocusModeWidget(Root.AssertQ("FreeTierWidget"));
        }

        public void Init(
            RouteTrainingScreenController controller,
            TrainingScreenSettings settings,
            SplitsController splitsController,
            HashSet<CareerTrainingSession> trainingSessions,
            CareerManager careerManager,
            IRideScreenCustomizationManager rideCustomizationManager,
            ReverseTrialController reverseTrialController,
            Action openMenu)
        {
            trainingTimeWidget.Init(settings, splitsController, null);

            // The lap button gets the controller's CreateLap as its action, plus a multi-lap flag
            // computed from the settings through the extension class, which is called explicitly.
            lapButton.Init(controller.CreateLap, Backend.Training.Settings.TrainingScreenSettingsExtensions.IsMultiLap(settings), controller.TutorialMode, rideCustomizationManager, controller.RideScreenVariant);
            pauseButtonWidget.Init(rideCustomizationManager, controller.RideScreenVariant);

            // The pause button is shown only when the controller allows pausing; its click handler
            // is still assigned below either way.
            pauseButtonWidget.SetDisplay(controller.IsPauseAllowed);

            // The route name is read from the controller's training data at Init time and is not
            // refreshed afterwards.
            routeName.text = controller.Training.RouteData.RouteOverview.Name;

            shiftingWidget.Init();
            careerWidget.Init(trainingSessions, careerManager);
            freeTierWidget.Init(reverseTrialController);

            // This is assigned rather than subscribed, so a later Init replaces the previous pause
            // handler.
            pauseButtonWidget.OnPauseClicked = controller.PauseTraining;
            menuButton.Clicked(openMenu);
        }

        public void SetTraining(IRealRiderTraining<BaseRouteRider> training)
        {
            trainingTimeWidget.SetTraining(training);
            lapButton.SetTraining(training);
        }

        /// <summary>
        /// Reports whether the menu button is currently in its soft-enabled state.
        /// </summary>
        public bool IsMenuButtonSoftEnabled => menuButton.IsSoftEnabled();
    }
}
