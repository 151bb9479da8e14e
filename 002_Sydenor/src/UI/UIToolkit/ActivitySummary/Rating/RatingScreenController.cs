/*
 * Drives the rating screen for either a route or a workout. A Set overload must run before the
 * screen appears, because it picks the mode and stores the id and favourite flag. OnAppear then
 * publishes the matching dialog type to the app-state provider, and later ratings and favourite
 * toggles update that published dialog data. Messages from the companion app arrive through the
 * Caliburn IHandle interfaces: they toggle the favourite, forward a rating to the screen, or close
 * on a Next dialog action. Close closes the dialog, fires a skip-rating event if no rating was
 * sent, and then closes the screen.
 */
using System;
using System.Threading.Tasks;
using Sydenor.Backend.Network.SignalR.AppState;
using Sydenor.Backend.Network.SignalR.AppState.Models;
using Sydenor.Backend.Network.SignalR.AppState.Models.Dialog;
using Sydenor.Backend.Network.SignalR.Hubs.CompApp;
using Sydenor.Backend.Network.SignalR.Hubs.CompApp.Messages;
using Sydenor.Backend.Network.SignalR.Hubs.CompApp.Models.IncomingAction;
using Sydenor.Backend.Route;
using Sydenor.Backend.Route.Detail;
using Sydenor.Backend.Workout.Model;
using Sydenor.UI.Sys.RemoteAnalytics;
using Sydenor.UI.UIToolkit.Common.Analytics;
using PeldaRia.Utils.Threading;
// ReSharper disable CheckNamespace

namespace Sydenor.UI.UIToolkit.ActivitySummary.Rating
{
    public class RatingScreenController : UitkScreenController,
        Caliburn.Micro.IHandle<CompAppActionMessage<int>>,
        Caliburn.Micro.IHandle<CompAppActionMessage>,
        Caliburn.Micro.IHandle<CompAppActionMessage<CompAppDialogActionData>>
    {
        private const String FavoriteInteraction = "favorite";

        /// <summary>
        /// Set in Awake by casting baseScreen; it is null if the base screen is not a RatingScreen.
        /// </summary>
        private RatingScreen screen;
        
        private IRouteManager routeManager;
        private ISignalRAppStateProvider signalRAppStateProvider;
        
        /// <summary>
        /// Picks both the published dialog type and the path that ratings and favourite toggles
        /// take.
        /// </summary>
        private Boolean isWorkout;
        
        private int id;
        private Boolean isFavourite;
        /// <summary>
        /// Set by SendRating and never reset here; Close reads it to decide whether to report a
        /// skipped rating.
        /// </summary>
        private Boolean ratingSent;

        /// <summary>
        /// Defaults to the route dialog, since isWorkout starts false.
        /// </summary>
        private AppTrainingSessionDialogType dialogType => isWorkout ? AppTrainingSessionDialogType.RateWorkoutDialog : AppTrainingSessionDialogType.RateRouteDialog;
        
        protected override void Awake()
        {
            base.Awake();
            screen = baseScreen as RatingScreen;
            routeManager = Caliburn.Micro.IoC.Get<IRouteManager>();
            // Assigns the inherited uiAnalyticsManager that RouteFavouritesOnClick uses.
            uiAnalyticsManager = Caliburn.Micro.IoC.Get<IUiAnalyticsManager>();
            signalRAppStateProvider = Caliburn.Micro.IoC.Get<ISignalRAppStateProvider>();
        }

        /// <inheritdoc />
        public override void OnAppear(Boolean pushed)
        {
            base.OnAppear(pushed);
            
            // The published data carries the current favourite flag; without a provider, nothing
            // is published.
            signalRAppStateProvider?.SetTrainingSessionDialog(dialogType, new RatingDialogData { IsFavourite = isFavourite });
        }

        public void Set(RouteDetail route)
        {
            isWorkout = false;
            
            id = route.Id;
            isFavourite = route.IsFavourite;
        }
        
        public void Set(WorkoutOverview workout)
        {
            isWorkout = true;
            
            // The workout overload leaves isFavourite unchanged.
            id = workout.Id;
        }

        public void Close()
        {
            signalRAppStateProvider?.CloseTrainingSessionDialog(isWorkout ? AppTrainingSessionDialogType.RateWorkoutDialog : AppTrainingSessionDialogType.RateRouteDialog);
            
            if (!ratingSent)
            {
                // The id goes into the event path, e.g. "rate/route/42/skip-rating".
                AnalyticsExtensions.Fire(screen.AnalyticName + "/rate", string.Format("rate/route/{0}/skip-rating", id));
            }
            
            screen.Close();
        }

        public void SendRating(int rating)
        {
            // Set before publishing so the dialog data reports RatingSent as true.
            ratingSent = true;
            
            // The lambda edits the existing dialog data in place, keeping fields such as
            // IsFavourite.
            signalRAppStateProvider?.SetTrainingSessionDialog<RatingDialogData>(dialogType, d =>
            {
                d.RatingSent = ratingSent;
                d.UserRating = rating;
            });
            
            if (isWorkout)
            {
                SendWorkoutRating(rating);
                return;
            }
            
            SendRouteRating(rating);
        }

        public async Task FavouritesOnClick()
        {
            if (isWorkout)
            {
                await WorkoutFavouritesOnClick();
            }
            else
            {
                await RouteFavouritesOnClick();
            }
            
            // The flag is published only after the awaited toggle, so the companion app sees the
            // state left by the server call.
            signalRAppStateProvider?.SetTrainingSessionDialog<RatingDialogData>(dialogType, d =>
            {
                d.IsFavourite = isFavourite;
            });
        }
        
        private void SendRouteRating(int rating)
        {
            AnalyticsExtensions.Fire(screen.AnalyticName + "/rate", string.Format("rate/route/{0}/stars/{1}", id, rating));
            // The rating event fires first; the request is then started through AsyncCall, not
            // awaited here.
            routeManager.RateRouteAsync(id, rating).AsyncCall();
        }

        private async Task RouteFavouritesOnClick()
        {
            // The label names the new state: a route that is currently a favourite reports "off".
            uiAnalyticsManager.SendInteraction(this, FavoriteInteraction, isFavourite ? "off" : "on");
            
            AnalyticsExtensions.Fire(screen.AnalyticName + "/favourite", string.Format("route/{0}/favourite_{1}", id, isFavourite ? "off" : "on"));
            
            // If either request throws, the code below does not run, so isFavourite and the button
            // keep their old state.
            if (isFavourite)
            {
                await routeManager.UnsetRouteAsFavouriteAsync(id);
            }
            else
            {
                await routeManager.SetRouteAsFavouriteAsync(id);
            }
            
            isFavourite = !isFavourite;
            screen.UpdateFavouriteButton(isFavourite);
        }
        
        private void SendWorkoutRating(int rating)
        {
            
        }

        private async Task WorkoutFavouritesOnClick()
        {
            
        }

        // MARK: - IHandle

        void Caliburn.Micro.IHandle<CompAppActionMessage>.Handle(CompAppActionMessage message)
        {
            if (message?.Action == CompAppIncomingActionType.ToggleFavourite)
            {
                // A companion-app toggle takes the same path as a click on the screen, including
                // publishing the new state.
                FavouritesOnClick().AsyncCall();
            }
        }
        
        void Caliburn.Micro.IHandle<CompAppActionMessage<int>>.Handle(CompAppActionMessage<int> message)
        {
            if (message?.Action == CompAppIncomingActionType.Rate)
            {
                // The rating goes to the screen rather than to SendRating directly.
                screen?.SendRatingFromCompApp(message.Data);
            }
        }

        void Caliburn.Micro.IHandle<CompAppActionMessage<CompAppDialogActionData>>.Handle(CompAppActionMessage<CompAppDialogActionData> message)
        {
            // Only a Next action on a route or workout rating dialog closes the screen; other
            // dialog types and actions are ignored.
            if (message?.Action == CompAppIncomingActionType.DialogAction &&
                (message?.Data?.Type == AppTrainingSessionDialogType.RateRouteDialog || message?.Data?.Type == AppTrainingSessionDialogType.RateWorkoutDialog) &&
                message?.Data.Action == CompAppDialogActionType.Next)
            {
                Close();
            }
        }
    }
}
