/*
 * Builds the route detail action row: a start-ride button with options, plus favourite, watch,
 * download and show-more buttons. Initialize creates them and wires them to a controller it adds
 * to the same object. Populate hands the route to the controller, sets which buttons are active
 * and forces a first refresh. Update polls for download and favourite changes each frame and
 * requests a relayout when either callback runs. GetNodes gives keyboard or controller navigation
 * only the active buttons.
 */
using Consts = Sydenor.UI.Common.Consts;
using Sydenor.Backend.Translation;
using System.Linq;
using Sydenor.Backend.ContentProvider.Container;
using Sydenor.Backend.Route.Model;
using Sydenor.Backend.User.Settings;
using Sydenor.UI.Common.Buttons;
using Sydenor.UI.Common.Consts;
using Sydenor.UI.Common.Content.ContainerViews.DetailPage;
using Sydenor.UI.Common.Content.ContainerViews.DetailPage.Widgets;
using Sydenor.UI.Common.Factories;
using Sydenor.UI.Common.Formatting;
using Sydenor.UI.Common.Navigation;
using Sydenor.UI.Common.Styles;
using Sydenor.UI.Route.Content.Widgets;
using Sydenor.UI.Route.Tiles.Utils;
using Sydenor.UI.Sys.RemoteAnalytics;
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Route.Content
{
    public class RouteDetailActionButtonsView : ActionButtonsView<DetailPageButtonsContainer<RouteDetailViewModel>>
    {
        private RouteDetailActionButtonsController Controller { get; set; }
        private StartRideButton startTrainingButton;
        private SimpleButton favoritesButton;
        private SimpleButton watchButton;
        private DownloadRouteButton downloadButton;
        private SimpleButton showMoreButton;
        private Sprite favoriteOnSprite;
        private Sprite favoriteOffSprite;

        public void SetRideMode(RideMode rideMode)
        {
            // Any mode other than JustRide shows the time-trial variant.
            startTrainingButton.JustRide = rideMode == RideMode.JustRide;
            // The button's setter flags its own layout; this also flags the row, since the label
            // width can change.
            NeedsLayoutChildren = true;
        }

        protected override void Initialize()
        {
            base.Initialize();

            // The controller's Awake looks this view up with GetComponent, so both must stay on
            // one GameObject.
            Controller = AddComponent<RouteDetailActionButtonsController>();

            // The on and off sprites are kept as fields because FavoritesButtonUpdate swaps
            // between them.
            favoriteOnSprite = Resources.Load<Sprite>("Images/Design3/RouteDetail/icon-favorite_on");
            favoriteOffSprite = Resources.Load<Sprite>("Images/Design3/RouteDetail/icon-favorite");
            var justRideSprite = Resources.Load<Sprite>("Images/Design3/RouteDetail/icon-just_ride");
            var watchSprite = Resources.Load<Sprite>("Images/Design3/RouteDetail/icon-watch");
            var showMoreSprite = Resources.Load<Sprite>("Images/Design3/RouteDetail/icon-elipsis");

            startTrainingButton = AddButton<StartRideButton>(UIRect.Create<StartRideButton>(transform, "startTrainingButton"));
            startTrainingButton.StartJustRide += Controller.StartTrainingJustRide;
            startTrainingButton.StartTimeTrial += Controller.StartTrainingTimeTrial;
            startTrainingButton.ShowOptions += Controller.ShowRideOptionsPanel;

            favoritesButton = AddButton("favoritesButton", ButtonStyles.Tertiary.XLarge, I18n.Get("RouteDetailButtonsFavoritesButton"), favoriteOffSprite, Controller.FavoritesButtonClicked);
            // FavoritesControlComponent sends its own interaction with an on or off value, so the
            // button's built-in analytics is removed.
            favoritesButton.RemoveInteractionAnalytics();

            watchButton = AddButton("watchButton", ButtonStyles.Tertiary.XLarge, I18n.Get("RouteDetailButtonsWatchButton"), watchSprite, Controller.WatchButtonClicked);
            downloadButton = AddButton<DownloadRouteButton>(UIRect.Create<DownloadRouteButton>(transform, "downloadButton"));
            ButtonFactory.Design3.Style(downloadButton, ButtonStyles.Tertiary.XLarge);
            downloadButton.Action += Controller.DownloadButtonClicked;
            showMoreButton = AddButton("showMoreButton", ButtonStyles.Tertiary.XLarge, null, showMoreSprite, () =>
            {
            });
        }

        protected override void Update()
        {
            base.Update();

            // Using |= keeps an earlier layout request set even when a poll returns false.
            NeedsLayoutChildren |= Controller.UpdateDownloadButton(DownloadButtonUpdate);
            NeedsLayoutChildren |= Controller.UpdateFavoritesButton(FavoritesButtonUpdate);
        }

        protected override void Populate()
        {
            base.Populate();

            // Must run before the lines below, which read buttonsData and the route through the
            // controller.
            Controller.Set(ContentContainer.Data);

            watchButton.Active = Controller.WatchButtonEnabled;
            downloadButton.Active = Controller.DownloadButtonEnabled;
            // Show more is always hidden here, so GetNodes leaves it out.
            showMoreButton.Active = false;

            // Forcing pushes the current state at once, so the buttons match the new route even
            // without a change.
            Controller.UpdateDownloadButton(DownloadButtonUpdate, force: true);
            Controller.UpdateFavoritesButton(FavoritesButtonUpdate, force: true);

            NeedsLayoutChildren = true;
        }

        private void DownloadButtonUpdate(Backend.Route.Video.RouteVideoDownloadStatus status, Backend.Route.Video.RouteVideoDownloadProgress progress)
        {
            downloadButton.Set(status, progress);
        }

        private void FavoritesButtonUpdate(bool isFavorite)
        {
            // Only the icon colours are replaced: violet when the route is a favourite, the normal
            // active icon colour otherwise.
            favoritesButton.HoverColors().ButtonColors =
                favoritesButton.HoverColors().ButtonColors.With(icon: new StateColors(isFavorite
                        ? Consts.Colors.Design3.NonContextual.ElectricViolet.Default
                        : Consts.Colors.Design3.Icon.Active));
            // The icon and text both switch with the state, so the button reads "remove" while the
            // route is a favourite.
            favoritesButton.Icon = isFavorite ? favoriteOnSprite : favoriteOffSprite;
            favoritesButton.Text = isFavorite ? I18n.Get("RouteDetailButtonsRemoveButton") : I18n.Get("RouteDetailButtonsFavoritesButton");
        }

        protected override System.Collections.Generic.List<Node> GetNodes(UINavigation navigation)
        {
            // Navigation order follows this list, and the Where filter drops inactive buttons;
            // e.g. for a route without video, watch, download and show more drop out.
            var list = new System.Collections.Generic.List<Node>
            {
                navigation.Add(startTrainingButton.MainButton.ButtonComponent),
                navigation.Add(startTrainingButton.OptionsButton.ButtonComponent),
                navigation.Add(favoritesButton.ButtonComponent),
                navigation.Add(watchButton.ButtonComponent),
                navigation.Add(downloadButton.ButtonComponent),
                navigation.Add(showMoreButton.ButtonComponent),
            }.Where(item => item.Rect.Active).ToList();
            return list;
        }
    }
}
