/*
 * Builds the spectator view of a route ride: a close button, overview and detail altitude charts,
 * a nearby-riders panel, a start countdown, a timer, a riders list, a splits results panel and
 * current values. Initialize creates each view and hands that view's controller to the shared
 * SpectatorScreenController, marking it as spectator mode. Update, LayoutChildren and the toggles
 * dereference views made in Initialize, so it must have run first. Update refreshes the riders
 * list at most every half second while the list is open. The riders list and splits panel exclude
 * each other: opening one closes the other, and Escape closes whichever is open before opening the
 * menu. Subclasses supply the concrete riders view.
 */
using System;
using Sydenor.Backend.Training.Riders;
using Sydenor.UI.Career;
using Sydenor.UI.Common;
using Sydenor.UI.Common.Consts;
using Sydenor.UI.Common.CurrentValues;
using Sydenor.UI.Common.Dialog;
using Sydenor.UI.Common.Factories;
using Sydenor.UI.Spectator.SplitsResults;
using Sydenor.UI.Training;
using Sydenor.UI.Training.AltitudeChart;
using Sydenor.UI.Training.NearbyRiders;
using Sydenor.UI.Training.RidersList;
using Sydenor.UI.Workout.Career;
using PeldaRia.UI;
using PeldaRia.UI.Dialogs;
using PeldaRia.Utils.Clocks;
using UnityEngine;
using Sydenor.Backend.Translation;

namespace Sydenor.UI.Spectator
{
    public abstract class SpectatorScreenBase : BaseRouteTrainingScreen
    {
        /// <summary>
        /// Minimum seconds between riders-list refreshes. For example, with the last refresh at
        /// 10.0 s, a frame at 10.4 s skips and a frame at 10.6 s refreshes.
        /// </summary>
        private const double UpdateRidersListInterval = 0.5;
        
        public UIButton CloseButton { get; protected set; }

        public TrainingTimeView TrainingTimeView { get; private set; }
        public NearbyRidersViewBase NearbyRidersView { get; private set; }

        public TrainingAltitudeChartView AltitudeChart { get; private set; }
        public DetailAltitudeChartView DetailAltitudeChart { get; private set; }

        public SpectatorFollowedRiderInfoView FollowedRiderInfoView { get; private set; } 
        public RidersViewBase RidersView { get; private set; }
        public SplitsResultsView SplitsView { get; private set; }

        /// <summary>
        /// Hides the base Controller with a cast, which yields null for any other controller type;
        /// CreateController below adds a SpectatorScreenController so the cast matches.
        /// </summary>
        public new SpectatorScreenController Controller => controller as SpectatorScreenController;

        private Design3Dialog noRiderDialog;
        /// <summary>
        /// Clock time of the last riders-list refresh, read and written only in Update.
        /// </summary>
        private TimeSpan ridersListUpdatedTimestamp;
        private CurrentValuesViewBase currentValuesView;
        private UILabel countdownLabel;
        /// <summary>
        /// Braking indicator taken out of currentValuesView and parented directly to this screen.
        /// </summary>
        private UIView brakingView;

        protected override void Initialize()
        {
            base.Initialize();

            var closeButtonImage = Resources.Load<Sprite>("Images/Icons/menu-end-ride");
            CloseButton = ButtonFactory.CreateBlack(transform, null, closeButtonImage, ButtonSize.Plain, ButtonStyle.Round);
            CloseButton.name = "CloseButton";
            CloseButton.Image.Size = CloseButton.Image.NativeSize / 4;
            // From here on Controller is dereferenced without a null check, so base.Initialize
            // must already have produced it.
            CloseButton.OnClick.AddListener(Controller.Close);

            AltitudeChart = UIRect.Create<TrainingAltitudeChartView>(transform);
            // Each chart creates its own controller; the screen passes it to the spectator
            // controller. The overview chart lets pins be clicked but not dragged.
            Controller.AltitudeChartController = AltitudeChart.Controller as TrainingAltitudeChartController;
            Controller.AltitudeChartController.SpectatorMode = true;
            Controller.AltitudeChartController.AllowPinClick = true;
            Controller.AltitudeChartController.AllowPinDrag = false;

            DetailAltitudeChart = UIRect.Create<DetailAltitudeChartView>(transform);
            Controller.DetailAltitudeChartController = DetailAltitudeChart.Controller as DetailAltitudeChartController;
            Controller.DetailAltitudeChartController.SpectatorMode = true;

            NearbyRidersView = UIRect.Create<NearbyRidersViewDesktop>(transform);
            Controller.NearbyRidersController = NearbyRidersView.Controller;
            Controller.NearbyRidersController.SpectatorMode = true;
            Controller.NearbyRidersController.GetOnlineRaceRiderRankFunc = Controller.GetRiderRank;

            // Hidden until UpdateCountdownLabel shows it; overflow wrapping lets the 300-point
            // text extend past the label's bounds.
            countdownLabel = UIRect.Create<UILabel>(transform, "countdownLabel");
            countdownLabel.Font = Fonts.DriveMonoExtraBold;
            countdownLabel.FontSize = 300;
            countdownLabel.Color = Colors.White;
            countdownLabel.HorizontalOverflow = HorizontalWrapMode.Overflow;
            countdownLabel.VerticalOverflow = VerticalWrapMode.Overflow;
            countdownLabel.Active = false;

            TrainingTimeView = UIRect.Create<TrainingTimeView>(transform);

            // The subclass picks the riders view. Search text changes go straight to the
            // controller, and the view starts hidden until ToggleRidersList opens it.
            RidersView = CreateRidersView();
            RidersView.SearchInputField.OnValueChanged.AddListener(Controller.SearchRiders);
            RidersView.Active = false;
            
            RidersView.RidersListView.GetRiderRankFunc = Controller.GetRiderRank;
            // Clicking a row follows that rider; the switch turns leader-following on or off in
            // the controller.
            RidersView.RidersListView.RiderClickedAction = fUid => Controller.FollowRider(fUid);
            RidersView.FollowLeaderSwitch.OnValueChanged.AddListener(isOn => Controller.FollowLeader = isOn);

            SplitsView = UIRect.Create<SplitsResultsView>(transform);
            SplitsView.SpectatorScreenController = Controller;
            SplitsView.Active = false;

            currentValuesView = UIRect.Create<CurrentValuesView>(transform);
            Controller.CurrentValuesViewController = currentValuesView.Controller;
            Controller.CurrentValuesViewController.SpectatorMode = true;
            
            // The braking view is reparented before currentValuesView lays it out. It is then
            // moved to sibling index 0, so the other children draw over it.
            brakingView = currentValuesView.GetBrakingView();
            brakingView.transform.parent = transform;
            currentValuesView.LayoutBrakingView();
            brakingView.SetSiblingIndex(0);
        }
        
        protected override BaseTrainingScreenController CreateController() => AddComponent<SpectatorScreenController>();
        
        /// <summary>
        /// Spectators get no experience view or level-up view; both factories return null.
        /// </summary>
        protected override BaseTrainingExperienceView CreateExperienceView() => null;

        protected override LevelUpRenderedTextureModelAnimatorView CreateLevelUpView() => null;
        
        protected abstract RidersViewBase CreateRidersView();

        /// <summary>
        /// A spectator rides no meters of their own, so there is no reverse-trial indicator.
        /// </summary>
        public override void UpdateReverseTrialIndicator(int elapsed, int max, global::PeldaRia.Utils.Units.UnitSystem unitSystem)
        {
        }

        protected override void Update()
        {
            base.Update();

            // Refreshes only while the list is visible and the interval has passed; the timestamp
            // is reset before the controller is consulted.
            var updateRidersList = RidersView.Active && Clock.SecondsSince(ridersListUpdatedTimestamp) > UpdateRidersListInterval;
            if (updateRidersList)
            {
                ridersListUpdatedTimestamp = Clock.Now;
                
                if (Controller != null)
                {
                    // When the controller reports that it reloaded the list data, this tick skips
                    // the incremental update and the view refresh.
                    var dataReloaded = Controller.CheckRidersListDataReload();
                    if (dataReloaded == false)
                    {
                        Controller.UpdateRidersListIfNeeded();
                        RidersView.AllRiders = Controller.GetRidersWrapperList();
                        RidersView.UpdateVisibleRiders();
                    }
                }
            }
        }

        /// <summary>
        /// The gap defaults to Double.MinValue and is passed through unchanged. A negative time
        /// (before the start) is mirrored and shifted by one, so −3.2 becomes 4.2.
        /// </summary>
        public void SetTrainingTime(double time, double gap = Double.MinValue)
        {
            if (time < 0)
            {
                time = -time + 1;
            }

            TrainingTimeView.SetTrainingTime(time, gap);
        }

        public void UpdateCountdownLabel(double timeToStart)
        {
            // Shown only while timeToStart is in (−1, 5). For example, at 3.4 it shows "4" at
            // scale 1 + 0.4/2 = 1.2, shrinking toward 1 as the second runs out.
            var show = timeToStart < 5 && timeToStart > -1;
            
            countdownLabel.Active = show;

            if (show == false)
            {
                return;
            }
            
            if (timeToStart > 0)
            {
                countdownLabel.Text = ((int)timeToStart + 1) + "";
                countdownLabel.SetScale(1 + ((float)timeToStart - (int)timeToStart) / 2);
            }
            else
            {
                // At zero or below, the go label is shown. Truncation toward zero makes the
                // fraction negative, so −0.3 gives scale 1 − 0.3/6 = 0.95.
                countdownLabel.Text = I18n.Training.Get("trainingCountdownGoLabel");
                countdownLabel.SetScale(1 + ((float)timeToStart - (int)timeToStart) / 6);
            }

            // Re-centred on every call because the text and scale change.
            countdownLabel.Center = Size / 2;
        }
        
        public void ShowFollowedRiderInfoView(IRouteRider rider)
        {
            // Cancels any pending hide, so repeated calls restart the 10-second timer instead of
            // hiding early.
            CancelInvoke(nameof(HideFollowedRiderInfoView));

            if (FollowedRiderInfoView == null)
            {
                // Created lazily on first use and again after HideFollowedRiderInfoView destroys
                // it.
                FollowedRiderInfoView = UIRect.Create<SpectatorFollowedRiderInfoView>(transform);
            }
            
            FollowedRiderInfoView.SetRider(rider);
            LayoutChildren();

            Invoke(nameof(HideFollowedRiderInfoView), 10);
        }

        public void HideFollowedRiderInfoView()
        {
            if (FollowedRiderInfoView != null)
            {
                // The property is not reset. Recreation in ShowFollowedRiderInfoView relies on
                // Unity's == reporting a destroyed object as null.
                Destroy(FollowedRiderInfoView.gameObject);
            }
        }
        
        public void ShowNoRiderDialog()
        {
            // Only one no-rider dialog at a time; the field is cleared by HideNoRiderDialog, so
            // calls return here only while a dialog is shown.
            if (noRiderDialog != null)
            {
                return;
            }

            noRiderDialog = UIRect.Create<Design3Dialog>();
            noRiderDialog.SetTitle(I18n.Training.Get("spectatorNoRiderDialogTitle"));
            // The dialog's only button quits the spectator session through Controller.Close.
            noRiderDialog.AddButton(I18n.Other.Get("menuQuit"), DialogActionStyle.Destructive, Controller.Close);

            ShowDialog(noRiderDialog);
        }

        public void HideNoRiderDialog()
        {
            if (noRiderDialog != null)
            {
                noRiderDialog.HideDialog();
                // Clearing the field lets the next ShowNoRiderDialog build a new dialog.
                noRiderDialog = null;
            }
        }

        public virtual void ToggleRidersList()
        {
            if (RidersView == null)
            {
                return;
            }
            
            // Closes the splits panel first, so at most one of the two panels is open.
            if (SplitsView != null)
            {
                SplitsView.Active = false;
            }

            var riderViewActive = RidersView.Active;
            RidersView.Active = !riderViewActive;
        }

        public virtual void ToggleSplitsView()
        {
            if (SplitsView == null)
            {
                return;
            }
            
            if (RidersView != null)
            {
                RidersView.Active = false;
            }

            var splitsViewActive = SplitsView.Active;
            SplitsView.Active = !splitsViewActive;
        }
        
        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            CloseButton.Top = 10;
            // The close button sits 10 units left of the menu button. The change-view button goes
            // 10 units left of the close button, and the video-mode buttons are placed relative to
            // the change-view button.
            CloseButton.Right = menuButton.Left - 10;

            LayoutChangeViewButton(CloseButton.Left - 10);
            LayoutVideoModeButtons(changeViewModeButton);

            AltitudeChart.Width = Width;
            AltitudeChart.Layout(0.0f, 1.0f, 0.0f, 1.0f, 0.0f, 0.0f, 0.0f, 0.0f);

            DetailAltitudeChart.Layout(0.0f, 0.0f, 0.0f, 0.0f, 10, 100, 0.0f, 0.0f);
            // The second offset is 193 when the detail chart is active, and otherwise 100, the
            // same value the detail chart itself uses.
            NearbyRidersView.Layout(0.0f, 0.0f, 0.0f, 0.0f, 10, DetailAltitudeChart.Active ? 193 : 100, 0.0f, 0.0f);
            currentValuesView.Layout(0.0f, 0.0f, 0.0f, 0.0f, 10, 10, 0.0f, 0.0f);
            countdownLabel.Center = Size / 2;
            TrainingTimeView.Layout(0.5f, 0, 0.5f, 0, 0, 0, 0, 0);

            if (FollowedRiderInfoView != null)
            {
                FollowedRiderInfoView.Layout(0.5f, 0, 0.5f, 0, 0, 50, 0, 0);
            }

            RidersView.Layout(0, 0, 0, 0, 230, 0, 0, 0);
            // Riders list and splits panel share one geometry: screen width minus 240, height
            // minus the altitude chart. For example, 1920×1080 with a 200-high chart gives
            // 1680×880.
            RidersView.Size = new Vector2(Size.x - 240, Size.y - AltitudeChart.Size.y);
            
            if (SplitsView != null)
            {
                SplitsView.Layout(0, 0, 0, 0, 230, 0, 0, 0);
                SplitsView.Size = new Vector2(Size.x - 240, Size.y - AltitudeChart.Size.y);
            }
        }

        public override void OnEscape()
        {
            // Ignored when another screen or dialog is on top. Otherwise it closes an open panel
            // first (splits before riders) and only then opens the menu.
            if (IsOnTop == false)
            {
                return;
            }
            
            if (SplitsView != null && SplitsView.Active)
            {
                ToggleSplitsView();
                return;
            }
            
            if (RidersView != null && RidersView.Active)
            {
                ToggleRidersList();
                return;
            }

            Controller.ShowMenu();
        }
    }
}
