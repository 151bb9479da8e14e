using System.Linq;
using Sydenor.Backend.ContentProvider.Container;
using Sydenor.Backend.Translation;
using Sydenor.Backend.Workout.Model;
using Sydenor.UI.Common.Buttons;
using Sydenor.UI.Common.Consts;
using Sydenor.UI.Common.Factories;
using Sydenor.UI.Common.Navigation;
using Sydenor.UI.Common.Styles;
using Sydenor.UI.Common.Views.Page.Detail;
using Sydenor.UI.Common.Content.ContainerViews.DetailPage;
using Sydenor.UI.Route.Content.Widgets;
using Sydenor.UI.Workout.Content.Widgets;
using PeldaRia.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Sydenor.UI.Workout.Content {
    /// <summary>
    /// Action row on the workout detail page: start button, route widget, one of two FTP widgets,
    /// and a favourite toggle. Clicks go to the controller added in Initialize.
    /// </summary>
    public class WorkoutDetailActionButtonsView :
        ActionButtonsView<DetailPageButtonsContainer<WorkoutButtonsViewModel>> {
        /// <summary>
        /// Static so the two favourite icons are loaded once and shared by every instance of this
        /// view.
        /// </summary>
        static Sprite favoriteOnSprite;
        static Sprite favoriteOffSprite;

        SimpleButton startWorkoutButton;
        ChangeRouteActionButtonsWidget changeRouteWidget;
        FtpButtonWidget ftpWidget;
        FtpAdjustWidget ftpAdjustWidget;
        private SimpleButton favoritesButton;
        private DetailButtonTooltip buttonTooltip;

        WorkoutDetailActionButtonsController Controller { get; set; }

        protected override void Initialize() {
            base.Initialize();
            Controller = AddComponent<WorkoutDetailActionButtonsController>();

            // Loaded only while still null, so later instances reuse the sprites loaded by the
            // first one.
            if (favoriteOnSprite is null)
                favoriteOnSprite = Resources.Load<Sprite>("Images/Design3/RouteDetail/icon-favorite_on");
            if (favoriteOffSprite is null)
                favoriteOffSprite = Resources.Load<Sprite>("Images/Design3/RouteDetail/icon-favorite");

            startWorkoutButton = AddButton(nameof(startWorkoutButton), ButtonStyles.Accent.Jumbo,
                I18n.Get("StartWorkoutButton"), null, Controller.StartButtonClicked);

            changeRouteWidget = AddButton<ChangeRouteActionButtonsWidget>(
                UIRect.Create<ChangeRouteActionButtonsWidget>(transform, "changeRouteWidget"));
            changeRouteWidget.SetTitle(I18n.Get("WorkoutDetailHeaderRouteName"));
            changeRouteWidget.ChangeRouteAction = Controller.ChangeRoute;
            changeRouteWidget.NeedsNavigationUpdate += () => NeedsNavigationUpdate?.Invoke();

            ftpWidget = AddButton(UIRect.Create<FtpButtonWidget>(transform, "ftpWidget"));
            ftpWidget.SetTitle(I18n.Get("WorkoutSettingsFtpLabel"));
            ftpWidget.EditAction = Controller.ShowWorkoutOptionsPanel;

            ftpAdjustWidget = AddButton(UIRect.Create<FtpAdjustWidget>(transform, "ftpAdjustWidget"));
            ftpAdjustWidget.SetTitle(I18n.Get("FtpTestDetailTargetFtpLabel"));
            ftpAdjustWidget.FtpChanged = Controller.UpdateTargetFtp;

            favoritesButton = AddButton(nameof(favoritesButton), ButtonStyles.Tertiary.XLargeRoundIcon, null,
                favoriteOffSprite, null, Controller.FavoritesButtonClicked);
            // The tooltip is parented to the scroll content, not to this row, and every button
            // registers with it.
            buttonTooltip = UIRect.Create<DetailButtonTooltip>(scrollView.Content.transform, "buttonTooltip");
            buttonTooltip.Register(favoritesButton, I18n.Get("RouteDetailButtonsFavoritesButton"));
            
            buttonTooltip.Register(changeRouteWidget.DownloadButton, I18n.Get("DownloadRouteButtonTooltip"));
            // The download button can change its tooltip text later, and this routes that text
            // through the shared tooltip.
            changeRouteWidget.DownloadButton.SetTooltipText = text => buttonTooltip.Register(changeRouteWidget.DownloadButton, text);
        }

        protected override void Populate() {
            base.Populate();
            // A missing or unparsable parameter leaves the flag false, because TryParse sets its
            // out value to false on failure.
            Address.TryGetParameter("workout-from-inactive-training-plan", out string workoutFromInactiveTrainingPlan);
            bool.TryParse(workoutFromInactiveTrainingPlan, out bool workoutFromInactiveTrainingPlanBool);
            Controller.Set(ContentContainer.Data, workoutFromInactiveTrainingPlanBool);
            // The true argument presumably asks for an immediate refresh. The callback receives
            // the favourite state.
            Controller.UpdateFavoritesButton(FavoritesButtonUpdate, true);

            // At most one FTP widget is active. With no data, or a control type other than these
            // two, both are hidden.
            ftpWidget.Active = ContentContainer.Data?.FtpControl == WorkoutDetailViewModel.FtpControlType.UserFtp;
            ftpAdjustWidget.Active = ContentContainer.Data?.FtpControl == WorkoutDetailViewModel.FtpControlType.TestFtp;
            
            NeedsLayoutChildren = true;
            // Which widgets are active changes the set of navigation nodes, so the navigation is
            // rebuilt after toggling them.
            NeedsNavigationUpdate?.Invoke();
        }

        public void SetRoute(int routeId, string routeName, bool routeCanBeChanged) {
            changeRouteWidget.SetRoute(routeId, routeName, routeCanBeChanged);
            NeedsLayoutChildren = true;
        }

        public void SetFtp(string value) {
            ftpWidget.SetValue(value);
            NeedsLayoutChildren = true;
        }

        public void SetTargetFtp(int value) {
            ftpAdjustWidget.SetFtp(value);
            NeedsLayoutChildren = true;
        }
        
        private void FavoritesButtonUpdate(bool isFavorite) {
            StateColors colors = isFavorite
                ? new StateColors(Colors.Design3.NonContextual.ElectricViolet.Default)
                : new StateColors(Colors.Design3.Icon.Active);
            
            // Only the icon colour inside the hover colours is replaced, and the other state
            // colours are kept.
            favoritesButton.HoverColors().ButtonColors = favoritesButton.HoverColors().ButtonColors.With(icon: colors);
            favoritesButton.Icon = isFavorite ? favoriteOnSprite : favoriteOffSprite;
            buttonTooltip.Register(favoritesButton,
                isFavorite ? I18n.Get("RouteDetailButtonsRemoveButtonTooltip") : I18n.Get("RouteDetailButtonsFavoritesButtonTooltip"));
        }

        /// <summary>
        /// Navigation order follows the visual order: start, route buttons, the active FTP control,
        /// then favourite. Inactive FTP widgets add no nodes.
        /// </summary>
        protected override System.Collections.Generic.List<Node> GetNodes(UINavigation navigation) {
            var nodes = new System.Collections.Generic.List<Node> {
                navigation.Add(startWorkoutButton.ButtonComponent)
            };

            nodes.AddRange(changeRouteWidget.GetSelectables().Select(x => navigation.Add(x)));

            if (ftpWidget.Active) {
                nodes.Add(navigation.Add(ftpWidget.EditButton.ButtonComponent));
            }

            if (ftpAdjustWidget.Active) {
                nodes.AddRange(ftpAdjustWidget.GetSelectables().Select(x => navigation.Add(x)));
            }
            
            nodes.Add(navigation.Add(favoritesButton.ButtonComponent));

            return nodes;
        }
    }
}
