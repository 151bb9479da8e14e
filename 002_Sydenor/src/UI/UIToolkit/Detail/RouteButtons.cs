/*
 * Runs the action buttons on a route detail page: start, ride setup, favourite, watch and video
 * download. Set applies the loaded route data to each button and passes it to the training start
 * component, together with whether the page was opened from a long-term challenge. Two indicators
 * on the setup button follow remote user settings flags. One shows until the ride settings help
 * has been seen; the other marks an AR route once the help has been seen but pace partners are not
 * yet discovered. Remote settings change messages refresh both indicators, and download status
 * events refresh the download view.
 */
using System.Threading.Tasks;
using Caliburn.Micro;
using Sydenor.Backend.ContentProvider.Container;
using Sydenor.Backend.Route;
using Sydenor.Backend.Route.Model;
using Sydenor.Backend.Route.Video;
using Sydenor.Backend.Translation;
using Sydenor.Backend.User;
using Sydenor.Backend.User.Settings;
using Sydenor.Backend.Utils.Training;
using Sydenor.UI.Common.ScreenSystem;
using Sydenor.UI.Route.Content.ControlComponents;
using Sydenor.UI.UIToolkit.Common.Analytics;
using Sydenor.UI.UIToolkit.Common.Elements;
using Sydenor.UI.UIToolkit.Common.Elements.Utils;
using Sydenor.UI.UIToolkit.RideSettings;
using UnityEngine.UIElements;

namespace Sydenor.UI.UIToolkit.Detail
{
    public class RouteButtons : DetailContainerScript, IHandle<UserSettingsRemoteChangedMessage>
    {
        private readonly VisualElement setupIndicator;
        private readonly VisualElement setupNewIndicator;
        private readonly Button favoriteButton;
        private readonly Button watchButton;
        private readonly DownloadRouteButton downloadButton;
        private readonly VisualElement downloadedInfo;
        private readonly IRouteManager routeManager;
        private readonly IUserSettingsManager userSettingsManager;
        private readonly TrainingStartControlComponent startTrainingComponent;

        private RouteButtonsViewModel data;
        /// <summary>
        /// Favourite state as of the last Set; ToggleFavourite reads it to choose whether to set or
        /// unset the route as a favourite.
        /// </summary>
        private bool isFavourite;

        public bool HelpScreenAlreadyDisplayed => userSettingsManager.GetRemoteSettings().IsFlagTrue("ride-settings-help");

        /// <summary>
        /// True only for AR routes, after the help screen has been shown and before pace partners
        /// have been discovered; when data is null, the route counts as not AR.
        /// </summary>
        public bool ShouldDisplayNew => HelpScreenAlreadyDisplayed && 
                                        !userSettingsManager.GetRemoteSettings().IsFlagTrue("pace-partners-discovered") && 
                                        (data?.IsArRoute ?? false);
        /// <summary>
        /// True when the container address carries a long-term-challenge-route parameter, whatever
        /// its value.
        /// </summary>
        private bool IsOpenedFromLongTermChallenge => containerAddress.Parameters.TryGetValue("long-term-challenge-route", out _);

        public RouteButtons(VisualElement root, DetailPageButtonsContainer<RouteButtonsViewModel> container) : this(root)
        {
            InitContainer(container);
        }

        public RouteButtons(VisualElement root) : base(root)
        {
            startTrainingComponent = new TrainingStartControlComponent();
            RegisterContainerLoaded<DetailPageButtonsContainer<RouteButtonsViewModel>>(Set);

            routeManager = IoC.Get<IRouteManager>();
            userSettingsManager = IoC.Get<IUserSettingsManager>();

            var startButton = root.AssertQ<Button>("Start");
            var setupButton = root.AssertQ<Button>("Setup");
            setupIndicator = setupButton.AssertQ("Indicator");
            setupNewIndicator = setupButton.AssertQ("NewIndicator");
            favoriteButton = root.AssertQ<Button>("Favorite");
            watchButton = root.AssertQ<Button>("Watch");
            downloadButton = new DownloadRouteButton(root.AssertQ<Button>("Download"));
            downloadedInfo = root.AssertQ("DownloadedInfo");

            startButton.AsyncClicked(startTrainingComponent.StartTraining, "starttrainingbutton");
            setupButton.Clicked(OpenSetup, "optionsbutton");
            // The help indicator depends only on remote settings, so it is set here before any
            // data arrives and is later updated by OpenSetup and the settings change handler.
            setupIndicator.SetDisplay(!HelpScreenAlreadyDisplayed);
            setupNewIndicator.SetDisplay(false);
            favoriteButton.AsyncClicked(ToggleFavourite);
            watchButton.Clicked(StartWatch, "watchbutton");
            // Only the Done status counts as downloaded; any other status shows the download
            // button again on video routes.
            downloadButton.DownloadStatusChanged += status =>
            {
                var isDownloaded = status == RouteVideoDownloadStatus.Done;
                UpdateDownloadView(isDownloaded);
            };
        }

        public void Set(DetailPageButtonsContainer<RouteButtonsViewModel> container)
        {
            data = container.Data;
            isFavourite = data.IsFavourite;
            favoriteButton.EnableInClassList("favorite-button--on", isFavourite);
            favoriteButton.EnableInClassList("favorite-button--off", !isFavourite);
            favoriteButton.SetTooltip("simple/" + (isFavourite ? "RemoveFromFavouritesButton" : "AddToFavouritesButton"));
            watchButton.SetDisplay(data.CanWatch);
            // The route is set before IsDownloaded is read, so the view reflects this route's
            // download state.
            downloadButton.SetRoute(data.Id);
            var isDownloaded = downloadButton.IsDownloaded;
            UpdateDownloadView(isDownloaded);
            setupNewIndicator.SetDisplay(ShouldDisplayNew);
            startTrainingComponent.Init(data, IsOpenedFromLongTermChallenge);
        }


        private void OpenSetup()
        {
            var settingsScreen = Screens.Create<RideSettingsScreen>();
            settingsScreen.Set(data, IsOpenedFromLongTermChallenge);
            Screens.Push(settingsScreen);
            // On the first visit, the help screen is pushed above the settings screen and the flag
            // is saved so the help does not show again. The indicator is also hidden at once,
            // without waiting for the settings change message.
            if (!HelpScreenAlreadyDisplayed)
            {
                var settings = Screens.Create<RideSettingsHelpScreen>();
                settings.ShowFirstTimeInfo = true;
                Screens.Push(settings);
                userSettingsManager.SaveRemoteSettings(x => x.OneTimeFlags["ride-settings-help"] = true);
                setupIndicator.SetDisplay(false);
            }
        }

        public void StartWatch()
        {
            var parameters = new Backend.Training.Command.StartTrainingCommand(TrainingPrepareSettingsData.CreateWatch(data.Id), null);
            UIController.Instance.AppCommandDispatcher.Dispatch(parameters);
        }

        private async Task ToggleFavourite()
        {
            // The analytics name describes the action about to happen, so a route that is not yet
            // a favourite reports favoritebutton_on.
            favoriteButton.FireAnalytics("favoritebutton_" + (isFavourite ? "off" : "on"));
            if (isFavourite)
            {
                await routeManager.UnsetRouteAsFavouriteAsync(data.Id);
            }
            else
            {
                await routeManager.SetRouteAsFavouriteAsync(data.Id);
            }
        }


        private void UpdateDownloadView(bool isDownloaded)
        {
            // Non-video routes hide both the download button and the downloaded info, whatever the
            // download status.
            downloadedInfo.SetDisplay(isDownloaded && data.IsVideoRoute);
            downloadButton.SetDisplay(!isDownloaded && data.IsVideoRoute);
        }
        
        void IHandle<UserSettingsRemoteChangedMessage>.Handle(UserSettingsRemoteChangedMessage a)
        {
            setupIndicator.SetDisplay(!HelpScreenAlreadyDisplayed);
            setupNewIndicator.SetDisplay(ShouldDisplayNew);
        }
        
    }
}
