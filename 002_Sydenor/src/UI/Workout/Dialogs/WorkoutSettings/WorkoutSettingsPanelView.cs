/*
 * Settings panel for one workout, with a route section followed by an FTP section, and start and
 * reset buttons inherited from FilterPanelView. Button presses and the route section's download
 * and change buttons all go to WorkoutSettingsPanelViewController. The controller pushes state
 * back through SetRoute, ShowRouteLoading and UpdateFtp. Every frame, Update hands the controller
 * a callback through which download status reaches the route section.
 */
using Sydenor.Backend.AnalyticsNew.Common;
using Sydenor.Backend.Route.Detail;
using Sydenor.UI.Common;
using Sydenor.UI.Common.Search.FilterPanel;
using PeldaRia.Analytics;
using Sydenor.Backend.Translation;

namespace Sydenor.UI.Workout.Dialogs.WorkoutSettings
{
    public class WorkoutSettingsPanelView : FilterPanelView, IAddressableAnalyticView
    {
        public const string WorkoutSettingsPanelViewAddressComponentName = "WorkoutSettingsPanelView";
        
        private ChangeRouteView changeRouteView;
        private FtpSettingsView ftpSettingsView;
        public WorkoutSettingsPanelViewController Controller;
        public IAddressableViewAnalyticsData AnalyticPath { get; set; }

        protected override void Awake()
        {
            base.Awake();
            // The section builders in Initialize bind Controller's methods and hand it to the FTP
            // view, so it must already exist when they run.
            Controller = gameObject.AddComponent<WorkoutSettingsPanelViewController>();
        }

        protected override void Initialize()
        {
            base.Initialize();

            changeRouteView = CreateChangeRouteView("changeRouteView", I18n.Get("WorkoutSettingsRouteLabel"));
            ftpSettingsView = CreateFtpSettingsView("ftpSettingsView", I18n.Get("WorkoutSettingsFtpLabel"));
            SetButtonTexts(I18n.Get("StartWorkoutButton"), I18n.Get("ResetButton"));
        }

        protected override void Update()
        {
            base.Update();
            // Polled each frame, with DownloadButtonUpdate passed as the path by which status and
            // progress reach the download button.
            Controller.UpdateDownloadButton(DownloadButtonUpdate);
        }

        protected override void OnResetButton()
        {
            Controller.ResetView();
        }

        protected override void OnActionButton()
        {
            Controller.StartWorkout();
        }

        public void SetRoute(RouteDetail route, bool routeCanBeChanged)
        {
            changeRouteView.Set(route, routeCanBeChanged);
            NeedsUpdateNavigation?.Invoke();
        }

        public void UpdateFtp()
        {
            // Copies the controller's current FTP into the field.
            ftpSettingsView.Ftp = Controller.CurrentFtp;
        }

        void DownloadButtonUpdate(Backend.Route.Video.RouteVideoDownloadStatus status,
            Backend.Route.Video.RouteVideoDownloadProgress progress)
        {
            changeRouteView.UpdateDownloadButton(status, progress);
        }

        /// <summary>
        /// The start button follows FTP validity as reported by the FTP view; layout and navigation
        /// both change when it appears or disappears.
        /// </summary>
        private void ShowStartButton(bool show)
        {
            actionButton.Active = show;
            NeedsLayoutChildren = true;
            NeedsUpdateNavigation?.Invoke();
        }

        public void ShowRouteLoading(bool show)
        {
            changeRouteView.ShowLoading(show);
            NeedsUpdateNavigation?.Invoke();
        }

        private ChangeRouteView CreateChangeRouteView(string goName, string titleText)
        {
            var section = AddSection("Section_" + goName, titleText);
            var view = Create<ChangeRouteView>(goName);
            // The route buttons call straight into the controller.
            view.DownloadButtonAction = Controller.DownloadRoute;
            view.ChangeButtonAction = Controller.ChangeRoute;
            section.AddItem(view);
            return view;
        }

        private FtpSettingsView CreateFtpSettingsView(string goName, string titleText)
        {
            var section = AddSection("Section_" + goName, titleText);
            var view = Create<FtpSettingsView>(goName);
            // The FTP view needs the controller for the estimate and to report changed values.
            view.ShowStartButton += ShowStartButton;
            view.Controller = Controller;
            section.AddItem(view);
            return view;
        }
    }
}
