/*
 * Drives the ride-next dialog: it shows a route on its view, registers the dialog in the SignalR
 * app state so a companion app can act on it, and reports the user's choice to analytics. Awake
 * resolves the services and builds a pedaling checker, which Update then polls every frame; the
 * checker pushes activity changes into the view. Set must run before any message is handled,
 * because CanHandleMessage rejects everything while ViewModel is null. Companion-app dialog
 * actions arrive through Handle, which records their origin, presses the matching view button and
 * hides the view. The public ride methods read that origin to pick their analytics action types.
 */
using System.Threading.Tasks;
using Caliburn.Micro;
using PeldaRia.Analytics;
using PeldaRia.UI.Controller;
using Sydenor.Backend.Network.SignalR.AppState;
using Sydenor.Backend.Network.SignalR.AppState.Models;
using Sydenor.Backend.Network.SignalR.Hubs.CompApp;
using Sydenor.Backend.Network.SignalR.Hubs.CompApp.Messages;
using Sydenor.Backend.Network.SignalR.Hubs.CompApp.Models.IncomingAction;
using Sydenor.Backend.User;
using Sydenor.UI.Training.Analytics;
using Sydenor.Backend.Training.Riders.Checkers;
using PeldaRia.Utils.Units;
using System;

namespace Sydenor.UI.Training.Dialog.RideNext
{
    public class RideNextViewController : ViewController, IHandle<CompAppActionMessage<CompAppDialogActionData>>
    {
        private RideNextView view;
        private ISignalRAppStateProvider appStateProvider;
        private IAnalyticEventManager analyticEventManager;

        /// <summary>
        /// True once a companion-app message has pressed a button for the current view model. Set
        /// clears it, and the three ride methods use it to tell companion-app actions apart from
        /// clicks and pedalling.
        /// </summary>
        private bool ButtonActionInvokedCompApp { get; set; }

        private RideNextDialogViewModel ViewModel { get; set; }

        private UnitSystem unitSystem;
        private PedalingChecker pedalingChecker;

        protected override void Awake()
        {
            base.Awake();

            view = GetComponent<RideNextView>();

            unitSystem = IoC.Get<IUserProfileManager>().GetUser().UnitSystem;
            appStateProvider = IoC.Get<ISignalRAppStateProvider>();
            analyticEventManager = IoC.Get<IAnalyticEventManager>();

            // Built from the device set manager with a one-second TimeSpan; its activity changes
            // go straight to the view.
            pedalingChecker = new PedalingChecker(IoC.Get<Backend.DeviceSet.DeviceSetManager>(), TimeSpan.FromSeconds(1))
            {
                ActivityChangedAction = view.UserActivityChanged
            };
        }

        protected override void Start()
        {
            base.Start();

            // Pushes the checker's current state once, so the view shows the activity status
            // before any change is reported.
            view.UserActivityChanged(pedalingChecker.IsActive);
        }

        protected void Update()
        {
            // Polls every frame; the null check tolerates a checker that was never built.
            pedalingChecker?.CheckActivity();
        }

        protected override void OnDestroy()
        {
            // Tells the app state the JustRide dialog is closed, matching the only type Set can
            // register.
            appStateProvider?.CloseTrainingSessionDialog(AppTrainingSessionDialogType.RideNextDialogJustRide);

            base.OnDestroy();
        }

        public string GetDialogTitle() => ViewModel?.TitleText;

        public void Set(RideNextDialogViewModel viewmodel)
        {
            ViewModel = viewmodel;
            // A new view model starts as not driven by the companion app.
            ButtonActionInvokedCompApp = false;
            view.Set(ViewModel.Route, unitSystem);

            // Only RideNextDialogJustRide maps to an app-state dialog type. Any other DialogType
            // throws before anything is sent, although ViewModel and the view have already been
            // updated. ItemId is 0 here.
            appStateProvider?.SetTrainingSessionDialog(ViewModel.DialogType switch
            {
                RideNextDialogType.RideNextDialogJustRide => AppTrainingSessionDialogType.RideNextDialogJustRide,
                _ => throw new Exception("Not valid dialog type for RideNextView.")
            },
            new AppTrainingSessionDialogData
            {
                RouteId = ViewModel.Route.Id,
                ItemId = 0
            });
        }

        public async Task EndRide(int routeId)
        {
            // Picks the CompApp action when Handle ran first for this view model, and the click
            // action otherwise.
            var actionType = ButtonActionInvokedCompApp ?
                RideNextAnalyticsActionType.DeclineViaCompApp :
                RideNextAnalyticsActionType.DeclineViaClick;

            await SendAnalytics(actionType, false, routeId);

            // The A/B group is read from the Unity Remote Config key AB_GROUP_ID. End sends the
            // end action, while both NextRide variants send the continue action.
            await analyticEventManager.SendAbTestingAnalyticsAsync(
              testName: "ride_next",
              group: Unity.Services.RemoteConfig.RemoteConfigService.Instance.appConfig.GetString("AB_GROUP_ID"),
              action: "ride_next_dialog_end"
            );
        }

        public async Task NextRide(int routeId)
        {
            var actionType = ButtonActionInvokedCompApp ?
                RideNextAnalyticsActionType.AcceptViaCompApp :
                RideNextAnalyticsActionType.AcceptViaClick;

            await SendAnalytics(actionType, true, routeId);

            await analyticEventManager.SendAbTestingAnalyticsAsync(
              testName: "ride_next",
              group: Unity.Services.RemoteConfig.RemoteConfigService.Instance.appConfig.GetString("AB_GROUP_ID"),
              action: "ride_next_dialog_continue"
            );
        }

        public async Task NextRideWithPedaling(int routeId)
        {
            // Differs from NextRide only in reporting pedalling instead of a click when no
            // companion-app action came first.
            var actionType = ButtonActionInvokedCompApp ?
                RideNextAnalyticsActionType.AcceptViaCompApp :
                RideNextAnalyticsActionType.AcceptViaPedalling;

            await SendAnalytics(actionType, true, routeId);

            await analyticEventManager.SendAbTestingAnalyticsAsync(
              testName: "ride_next",
              group: Unity.Services.RemoteConfig.RemoteConfigService.Instance.appConfig.GetString("AB_GROUP_ID"),
              action: "ride_next_dialog_continue"
            );
        }

        private async Task SendAnalytics(RideNextAnalyticsActionType actionType, bool confirmed, int routeId)
        {
            // Sends one event holding the route type, the chosen action, whether the user
            // continued, and the route id.
            await analyticEventManager.CreateEventDataCollector<RideNextAnalyticsEventDataCollector>()
                .WithType(RideNextType.Route)
                .WithAction(actionType)
                .WithConfirmed(confirmed)
                .WithRouteId(routeId)
                .SendAsync();
        }

        void IHandle<CompAppActionMessage<CompAppDialogActionData>>.Handle(CompAppActionMessage<CompAppDialogActionData> message)
        {
            if (!CanHandleMessage(message))
            {
                return;
            }

            // Set before the button handler runs, so a ride method reached from that handler
            // reports a CompApp action type.
            ButtonActionInvokedCompApp = true;

            switch (message.Data.Action)
            {
                case CompAppDialogActionType.End:
                    // End presses the main button and Next presses the right one. A button with no
                    // handler is skipped, yet the view still hides.
                    view.MainButton.OnClick?.Invoke();
                    break;

                case CompAppDialogActionType.Next:
                    view.RightButton.OnClick?.Invoke();
                    break;
            }

            view.Hide();
        }

        private bool CanHandleMessage(CompAppActionMessage<CompAppDialogActionData> message)
        {
            // Messages that arrive before Set, and null messages, are ignored.
            if (message == null || ViewModel == null)
            {
                return false;
            }

            if (message.Action != CompAppIncomingActionType.DialogAction || message.Data == null)
            {
                return false;
            }

            // For JustRide, the message must name the same dialog; for any other dialog type, this
            // check passes.
            if (ViewModel.DialogType switch
                {
                    RideNextDialogType.RideNextDialogJustRide => message.Data.Dialog != AppTrainingSessionDialogType.RideNextDialogJustRide,
                    _ => false,
                })
            {
                return false;
            }

            // Only End and Next are accepted, matching the two cases Handle switches on.
            if (message.Data.Action != CompAppDialogActionType.End && message.Data.Action != CompAppDialogActionType.Next)
            {
                return false;
            }

            return true;
        }
    }
}
