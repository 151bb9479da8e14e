/*
 * Sits behind the route detail action buttons. Awake creates the download, favourites and
 * start-training components, and Set feeds them the route. Button events from the view become
 * actions: starting a ride, opening ride settings, dispatching a watch command, and download and
 * favourite toggles. The view polls the Update methods, which call back only on a change or when
 * forced. Local settings messages keep the start button's ride mode in sync.
 */
using System;
using Caliburn.Micro;
using ArApp.Bff.Model.Content.Response.Route;
using Sydenor.Backend.ContentProvider;
using Sydenor.Backend.Route.Model;
using Sydenor.Backend.Training.Command;
using Sydenor.Backend.Utils.Training;
using Sydenor.UI.Common.ScreenSystem;
using Sydenor.Backend.Route.RouteCollection;
using Sydenor.Backend.User;
using Sydenor.Backend.User.Settings;
using PeldaRia.Utils.Threading;
using Sydenor.UI.Common.Content.ContainerViews.DetailPage.ControlComponents;
using Sydenor.UI.Route.Content.ControlComponents;
using PeldaRia.UI.Controller;

namespace Sydenor.UI.Route.Content
{
    public class RouteDetailActionButtonsController : ViewController, IHandle<UserSettingsLocalChangedMessage>
    {
        private VideoDownloadControlComponent downloadComponent;
        private FavoritesControlComponent favoritesComponent;
        private TrainingStartControlComponent startTrainingComponent;
        private RouteDetailActionButtonsView view;
        private RouteButtonsViewModel buttonsData;
        private IUserSettingsManager userSettingsManager;

        protected override void Awake()
        {
            base.Awake();
            userSettingsManager = IoC.Get<IUserSettingsManager>();
            // The view adds this controller in its own Initialize, so the lookup finds it on the
            // same GameObject.
            view = GetComponent<RouteDetailActionButtonsView>();

            downloadComponent = AddComponent<VideoDownloadControlComponent>();
            favoritesComponent = AddComponent<FavoritesControlComponent>();
            // A plain object created with new, unlike the two MonoBehaviour components above.
            startTrainingComponent = new TrainingStartControlComponent();
        }

        public void Set(RouteDetailViewModel data)
        {
            // The ride mode is read from local settings on every Set, and later changes come
            // through the message handler.
            view.SetRideMode(userSettingsManager.GetLocalSettings().PreferredRideMode);

            downloadComponent.SetRoute(data.RouteId);
            favoritesComponent.SetRoute(data);
            // CanWatch and IsVideoRoute both come from HasVideo, so watch and download are enabled
            // together; PersonalRecord turns seconds into a TimeSpan, e.g. 90 becomes 1:30.
            buttonsData = new RouteButtonsViewModel(new RouteButtonsViewModelContractData
            {
                Id = data.RouteId, IsFavourite = data.IsFavourite, CanWatch = data.HasVideo, IsArRoute = data.IsAr,
                IsVideoRoute = data.HasVideo, PersonalRecord = System.TimeSpan.FromSeconds(data.PersonalRecordSeconds)
            });
            // Init must come before StartTraining, which works on this data.
            startTrainingComponent.Init(buttonsData);
        }

        // Either mode starts the ride; the ride opens with its time-trial warm-up.
        public void StartTrainingJustRide()
        {
            startTrainingComponent.StartTraining().AsyncCall();
        }

        public void StartTrainingTimeTrial()
        {
            startTrainingComponent.StartTraining().AsyncCall();
        }

        public void ShowRideOptionsPanel()
        {
            // Reads buttonsData, so Set must have run first.
            Screens.Push(new RideSettingsScreenAddress(buttonsData.Id));
        }

        public void WatchButtonClicked()
        {
            // Watching is started by dispatching a StartTrainingCommand with watch settings for
            // this route and null as the second argument.
            UIController.Instance.AppCommandDispatcher.Dispatch(
                new StartTrainingCommand(TrainingPrepareSettingsData.CreateWatch(buttonsData.Id), null));
        }
        public void DownloadButtonClicked()
        {
            downloadComponent.DownloadClicked();
        }

        public void FavoritesButtonClicked()
        {
            favoritesComponent.Clicked();
        }

        public void StartListButtonClicked()
        {
        }

        /// <summary>
        /// The null-conditional check keeps both properties false before Set has run.
        /// </summary>
        public bool DownloadButtonEnabled => buttonsData?.IsVideoRoute == true;
        public bool WatchButtonEnabled => buttonsData?.CanWatch == true;

        public bool UpdateDownloadButton(Action<Backend.Route.Video.RouteVideoDownloadStatus, Backend.Route.Video.RouteVideoDownloadProgress> updateFunc, bool force = false)
        {
            // The component call is evaluated before force, so its changed flag is cleared even on
            // a forced update.
            if (downloadComponent.UpdateButtonStateIfChanged(out var status, out var progress) || force)
            {
                updateFunc(status, progress);
                return true;
            }
            return false;
        }

        public bool UpdateFavoritesButton(Action<bool> updateFunc, bool force = false)
        {
            if (favoritesComponent.UpdateButtonStateIfChanged(out var isFavorite) || force)
            {
                updateFunc(isFavorite);
                return true;
            }
            return false;
        }

        void IHandle<UserSettingsLocalChangedMessage>.Handle(UserSettingsLocalChangedMessage message)
        {
            // Messages can still arrive after this object is destroyed, and the check keeps them
            // from touching the view.
            if (IsDestroyed)
            {
                return;
            }

            view.SetRideMode(message.Data.PreferredRideMode);
        }
    }
}
