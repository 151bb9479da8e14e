/*
 * Contract for the route training screen. Init receives the settings and fourteen collaborators,
 * among them controllers for segments, climbs, splits and AR as well as several managers. Other
 * members set the training, start a countdown, pause the ride, and show or hide warm-up, cooldown,
 * the ride-next screen, alerts and dialogs. The dialog methods return nothing, so the screen
 * reports the user's choice only by invoking the Actions the caller passes in.
 */
using Sydenor.Backend.Career;
using Sydenor.Backend.Career.Session;
using Sydenor.Backend.DeviceSet;
using Sydenor.Backend.Kudos;
using Sydenor.Backend.Recommendation.Model;
using Sydenor.Backend.Route;
using Sydenor.Backend.Training;
using Sydenor.Backend.Training.Customization;
using Sydenor.Backend.Training.Route;
using Sydenor.Backend.Training.Riders;
using Sydenor.Backend.Training.Riders.Checkers;
using Sydenor.Backend.Training.Settings;
using Sydenor.Backend.User;
using Sydenor.UI.ReverseTrial;
using Sydenor.UI.Training.AR;
using Sydenor.UI.Training.Climbs;
using Sydenor.UI.Training.RouteSegments;
using Sydenor.UI.Training.Splits;
using Sydenor.UI.UIToolkit.Common.Dialogs;
using Sydenor.UI.UIToolkit.Training.RideAlert;
using System;
using System.Collections.Generic;

namespace Sydenor.UI.UIToolkit.Training
{
    public interface IRouteTrainingScreen
    {
        /// <summary>
        /// Takes every collaborator at once. An implementation holds these references for its later
        /// calls, which is why callers pass them before using the other members.
        /// </summary>
        void Init(TrainingScreenSettings settings, RidersUpdateResolver updateResolver,
            HashSet<CareerTrainingSession> trainingSessions, CareerManager careerManager,
            RouteSegmentsController routeSegmentsController, RouteClimbsController routeClimbsController,
            IRideScreenCustomizationManager rideCustomizationManager, ReverseTrialController reverseTrialController,
            SplitsController splitsController, TrainingARController arController, KudosManager kudosManager, 
            IUserSettingsManager userSettingsManager, IRouteManager routeManager, DeviceSetManager deviceSetManager);
        void SetNewTraining(IRealRiderTraining<BaseRouteRider> training);
        /// <summary>
        /// The optional callback receives a float and returns a bool; it defaults to null, so
        /// callers can omit it.
        /// </summary>
        void StartCountDown(ITraining training, float newCountDown, Func<float, bool> onCountDownUpdateFunc = null);
        void PauseRide();
        
        void BringToFront();
        /// <summary>
        /// The confirm and cancel Actions are the only way this call reports the choice back.
        /// </summary>
        void ShowTeleportConfirmationDialog(Action confirmAction, Action cancelAction);
        void ShowEndTrainingConfirmationDialog(Action continueAction, Action endAction);
        void ShowEndOnlineRaceConfirmationDialog();
        
        void HideCurrentDialog();

        void ShowWarmUp(RouteTraining training, WarmupTraining warmUp, bool isCompetitiveMode);
        void HideWarmUp();
        /// <summary>
        /// Unlike ShowWarmUp, this takes no training object; it takes the SplitsController and an
        /// isRace flag instead.
        /// </summary>
        void ShowCooldown(CooldownTraining coolDown, SplitsController splitsController, bool isRace);
        void HideCooldown();
        void ShowRideNextScreen(RideNextRecommendationViewModel rideNextData);
        /// <summary>
        /// Takes a PedalingChecker together with start-over and continue callbacks, which the
        /// screen invokes for the two choices.
        /// </summary>
        void InitContinueFromLastPositionDialog(ITraining training, PedalingChecker pedallingChecker, Action onStartOverAction, Action onContinueAction);
        
        void ShowRideAlert(RideAlertData data);
        void HandleUserBanned(string userName, bool isMainRider);
        void CompAppToggleHideUI();

        /// <summary>
        /// showCloseButton defaults to true.
        /// </summary>
        void ShowDialog(UitkDialog dialog, bool showCloseButton = true);
        void ShowShiftingControls(bool display);
    }
}
