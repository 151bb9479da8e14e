/*
 * Builds the in-ride screen of a route training session, lays it out, and passes user input to a
 * TrainingScreenController. Initialize creates the overlays, charts, indicators and countdown
 * label and gives each view's controller to the screen controller. Update runs every frame: it
 * reads user settings and the dialog fields, sets whether the pause button can be pressed, and
 * refreshes the rider search list at a limited rate. LayoutChildren stacks the top-centre widgets
 * one below another under the training time view. Each dialog, toast and view is held in a field
 * that its Show and Hide methods set and test for null, and Update reads those fields. Subclasses
 * supply the platform views through abstract Create methods, and InitKudosView must run before the
 * toggles or any layout pass because they use kudosView without a null check.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Sydenor.Backend.Route.Detail;
using Sydenor.Backend.Route.Model;
using Sydenor.Backend.Training;
using PeldaRia.Utils.Threading;
using Sydenor.UI.Career;
using Sydenor.UI.Common;
using Sydenor.UI.Common.CurrentValues;
using Sydenor.UI.Common.Dialog;
using Sydenor.UI.Common.Factories;
using Sydenor.UI.Common.Styles;
using Sydenor.UI.ReverseTrial;
using Sydenor.UI.Training.AltitudeChart;
using Sydenor.UI.Training.Analytics;
using Sydenor.UI.Training.Dialog;
using Sydenor.UI.Training.Dialog.Results;
using Sydenor.UI.Training.Dialog.RideNext;
using Sydenor.UI.Training.Drafting;
using Sydenor.UI.Training.Instructions;
using Sydenor.UI.Training.Kudos;
using Sydenor.UI.Training.LiveSegment;
using Sydenor.UI.Training.Magnet;
using Sydenor.UI.Training.MultiLap;
using Sydenor.UI.Training.NearbyRiders;
using Sydenor.UI.Training.Shifting;
using Sydenor.UI.Training.Splits;
using Sydenor.UI.Training.Statistics;
using Sydenor.UI.Workout.Career;
using PeldaRia.Analytics;
using PeldaRia.UI;
using PeldaRia.UI.Animations;
using PeldaRia.UI.Dialogs;
using PeldaRia.Utils.Clocks;
using PeldaRia.Utils.Formatters;
using PeldaRia.Utils.Units;
using TMPro;
using UnityEngine;
using Color = UnityEngine.Color;
using ButtonStyle = Sydenor.UI.Common.Factories.ButtonStyle;
using Sydenor.Backend.Translation;

namespace Sydenor.UI.Training
{
    /// <summary>
    /// Subclasses implement six Create factories. Initialize calls the statistics, magnet, nearby
    /// riders and riders ones, while the instructions and kudos views are created only when
    /// InitInstructionsView and InitKudosView are called.
    /// </summary>
    public abstract class TrainingScreenBase: BaseRouteTrainingScreen
    {
        /// <summary>
        /// Resolved from the IoC container in Initialize. Only ShowRideNextDialog uses it, to
        /// report that no next route could be shown.
        /// </summary>
        protected IAnalyticEventManager analyticEventManager;
        
        private const string PauseButtonIconPath = "Images/Icons/icon-pause";
        private const string StopButtonIconPath = "Images/Icons/icon-stop";
        private const string CloseButtonIconPath = "Images/Icons/close";
        
        /// <summary>
        /// Seconds left at which ShowCountDown stops showing the get-ready text and shows digits.
        /// With 4, the digits run 4, 3, 2, 1, because a digit is (int)timeToStart + 1.
        /// </summary>
        private const float NumericCountDownDuration = 4f;
        /// <summary>
        /// The Go text scale eases from 1.0 down to 0.9 over StartCountDownTextEffectDuration
        /// seconds.
        /// </summary>
        private const float StartCountDownTextEffectSizeChange = -0.1f;
        private const float StartCountDownTextEffectDuration = 1f;
        /// <summary>
        /// Each digit starts at up to 1.5 times its size and shrinks toward 1.0 as its second runs
        /// out.
        /// </summary>
        private const float CountDownTextEffectSizeChange = 0.5f;

        /// <summary>
        /// The get-ready text starts at 1.1 times its size and eases to 1.0 when the digits begin.
        /// </summary>
        private const float CountDownGetReadyTextEffectSizeChange = 0.1f;

        /// <summary>
        /// ShowStartText resets the label to this size because the digits switch it to
        /// CountDownFontSize.
        /// </summary>
        private const int CountDownTextsFontSize = 200;
        private const int CountDownFontSize = 300;

        /// <summary>
        /// UpdateFindRider rebuilds the rider list at most once per this many seconds, measured
        /// from findRiderLastUpdateTimestamp.
        /// </summary>
        private const double UpdateFindRiderListInterval = 0.5;
        private TimeSpan findRiderLastUpdateTimestamp;

        /// <summary>
        /// Update writes these every frame, so the property setters mark the layout dirty only when
        /// the value actually changes.
        /// </summary>
        private bool showDetailAltitudeChart;
        private bool showNearbyRidersList;
        
        private string getReadyText;

        /// <summary>
        /// Holds the distance from ShowTeleportConfirmationDialog until the continue button applies
        /// it.
        /// </summary>
        private double teleportDialogDistance;

        /// <summary>
        /// Vertical gap below TrainingTimeView where the top-centre widget stack begins.
        /// </summary>
        protected const float TopCenterWidgetsTopInset = 17f;
        /// <summary>
        /// General spacing between stacked widgets and screen edges. ShowLap also passes it to
        /// Invoke as a delay, so the lap view lasts 10 seconds.
        /// </summary>
        private const float TopCenterWidgetsMiddleInset = 10f;

        private ShiftingView shiftingView;
        
        /// <summary>
        /// Taken from currentValuesView in Initialize and reparented onto this screen so it can be
        /// ordered next to shiftingView.
        /// </summary>
        private global::PeldaRia.UI.UIView brakingView;

        private SplitResultsView splitResultsView;

        /// <summary>
        /// Laid out in the top-left corner. LayoutChildren places shiftingView relative to its
        /// edges.
        /// </summary>
        protected CurrentValuesViewBase currentValuesView;
        
        protected global::PeldaRia.UI.UIButton pauseButton;

        /// <summary>
        /// Created only through InitKudosView. It is hidden while the statistics or rider search
        /// overlay is open.
        /// </summary>
        protected KudosViewBase kudosView;
        /// <summary>
        /// The Show and Hide methods test these dialog fields for null to avoid duplicates, and
        /// Update reads them to derive the paused and pause-button states.
        /// </summary>
        private WarmUpDialog warmUpDialog;
        private CoolDownDialog coolDownDialog;
        private ResultsDialog resultsDialog;
        private global::PeldaRia.UI.UILabel countDownLabel;
        private LapCreatedView lapCreatedView;
        
        private Design3Dialog endTrainingConfirmationDialog;
        private Design3Dialog endOnlineRaceConfirmationDialog;
        private Design3Dialog trainingPausedDialog;
        private Design3Dialog skipTutorialDialog;
        private Design3Dialog teleportConfirmationDialog;
        
        /// <summary>
        /// Created at most once by ShowContinueOrRestartDialog.
        /// CheckAndUpdateContinueOrRestartDialog pauses it while the rider is not moving.
        /// </summary>
        private ResumeOrRestartDialog resumeOrRestartDialog;

        /// <summary>
        /// Kept so that HideGroupRideLeaderDisconnectedToast can hide the toast before its 10
        /// seconds run out. Each new show replaces the reference.
        /// </summary>
        private ToastNotification groupRideLeaderDisconnectedToast;

        /// <summary>
        /// Invoked after ShowRideNextDialog has put the ride-next view on screen. It is not invoked
        /// when no next route exists.
        /// </summary>
        public System.Action OnRideNextVariantShow;

        public DraftingIndicatorView DraftingIndicatorView { get; private set; }

        public ReverseTrialTrainingIndicatorView ReverseTrialIndicatorView { get; private set; }

        public TrainingAltitudeChartView AltitudeChart { get; private set; }

        public DetailAltitudeChartView DetailAltitudeChart { get; private set; }

        public NearbyRidersViewBase NearbyRidersView { get; private set; }

        public MagnetViewBase MagnetView { get; private set; }

        public TrainingTimeView TrainingTimeView { get; private set; }

        public InstructionsViewBase InstructionsView { get; private set; }

        public LiveSegmentProgressView LiveSegmentProgressView { get; private set; }
        
        /// <summary>
        /// True while either full overlay is open. ToggleStatistics and ToggleFindRider invoke
        /// OverlayToggled after changing these flags so listeners can re-read it.
        /// </summary>
        public bool HasActiveOverlay => (StatisticsView != null && StatisticsView.Active) ||
                                        (FindRiderView != null && FindRiderView.Active);

        public Action OverlayToggled { get; set; }
        
        /// <summary>
        /// Mirrors the remote altitude-detail setting. A change triggers relayout because
        /// NearbyRidersView moves down when the detail chart is active.
        /// </summary>
        protected bool ShowDetailAltitudeChart
        {
            get => this.showDetailAltitudeChart;
            set
            {
                if (this.showDetailAltitudeChart != value)
                {
                    this.showDetailAltitudeChart = value;
                    this.NeedsLayoutChildren = true;
                }
            }
        }
        
        /// <summary>
        /// Mirrors the local nearby-riders setting. A change marks the layout dirty.
        /// </summary>
        protected bool ShowNearbyRidersList
        {
            get => this.showNearbyRidersList;
            set
            {
                if (this.showNearbyRidersList != value)
                {
                    this.showNearbyRidersList = value;
                    this.NeedsLayoutChildren = true;
                }
            }
        }

        protected abstract NearbyRidersViewBase CreateNearbyRidersView();

        public StatisticsViewBase StatisticsView { get; private set; }

        protected abstract StatisticsViewBase CreateStatisticsView();

        public Sydenor.UI.Training.RidersList.RidersViewBase FindRiderView { get; private set; }

        protected abstract Sydenor.UI.Training.RidersList.RidersViewBase CreateRidersView();

        protected abstract MagnetViewBase CreateMagnetView();

        protected abstract InstructionsViewBase CreateInstructionslView();

        protected abstract KudosViewBase CreateKudosView(bool needMobileView);

        /// <summary>
        /// CreateController adds a TrainingScreenController, which this cast returns. Any other
        /// controller type would give null.
        /// </summary>
        public new TrainingScreenController Controller => controller as TrainingScreenController;

        /// <summary>
        /// Recomputed in Update each frame from endTrainingConfirmationDialog.
        /// </summary>
        public bool EndRideConfirmationDialogDisplayed { get; private set; }

        /// <summary>
        /// Recomputed in Update. It is also true while the end-training confirmation is up, not
        /// only the paused dialog.
        /// </summary>
        public bool TrainingPausedDialogDisplayed { get; private set; }

        public override bool AllowLegacyScaling => true;
        
        /// <summary>
        /// The experience view is hidden while the rider search overlay is open and shown
        /// otherwise.
        /// </summary>
        private bool ShouldShowExperience => !IsFindRiderViewVisible;
        
        private bool IsFindRiderViewVisible => FindRiderView != null && FindRiderView.Active;

        /// <summary>
        /// The order matters: each view is created before its controller is handed to Controller,
        /// and the search wiring needs FindRiderView to exist before listeners are added.
        /// </summary>
        protected override void Initialize()
        {
            // Runs first because the later steps use Controller, experienceView and transform.
            // This class only supplies those through CreateController and CreateExperienceView.
            base.Initialize();

            analyticEventManager = Caliburn.Micro.IoC.Get<IAnalyticEventManager>();

            // The statistics overlay starts hidden. It is moved to the first sibling so later
            // children draw over it until it is toggled on.
            StatisticsView = CreateStatisticsView();
            Controller.StatisticsController = StatisticsView.Controller;
            StatisticsView.Active = false;
            StatisticsView.SetAsFirstSibling();

            // Created without an icon. UpdatePauseButton later loads the pause or stop icon
            // depending on race mode.
            pauseButton = ButtonFactory.CreateBlack(transform, null, null, ButtonSize.Plain, ButtonStyle.Round);
            pauseButton.name = "pauseButton";
            pauseButton.OnClick.AddListener(PauseButtonClicked);

            DetailAltitudeChart = global::PeldaRia.UI.UIRect.Create<DetailAltitudeChartView>(transform);
            // The "as" cast leaves the controller property null if the chart's controller has
            // another type.
            Controller.DetailAltitudeChartController = DetailAltitudeChart.Controller as DetailAltitudeChartController;

            TrainingTimeView = global::PeldaRia.UI.UIRect.Create<TrainingTimeView>(transform);

            DraftingIndicatorView = global::PeldaRia.UI.UIRect.Create<DraftingIndicatorView>(transform, nameof(DraftingIndicatorView));
            // Visibility changes trigger relayout because LayoutChildren advances the widget stack
            // past the drafting indicator only when it is visible.
            DraftingIndicatorView.VisibilityChangedAction = () => NeedsLayoutChildren = true;
            DraftingIndicatorView.Hide(false);
            DraftingIndicatorView.SetAsFirstSibling();

            // Starts inactive. ToggleReverseTrialIndicator shows it, except in tutorial mode.
            ReverseTrialIndicatorView = global::PeldaRia.UI.UIRect.Create<ReverseTrialTrainingIndicatorView>(transform, nameof(ReverseTrialIndicatorView));
            ReverseTrialIndicatorView.SetAsFirstSibling();
            ReverseTrialIndicatorView.Active = false;
            
            MagnetView = CreateMagnetView();
            MagnetView.Active = false;
            MagnetView.SetAsFirstSibling();

            NearbyRidersView = CreateNearbyRidersView();
            Controller.NearbyRidersController = NearbyRidersView.Controller;
            // Nearby riders show online race ranks from the same Controller.GetRiderRank used by
            // the rider search list.
            Controller.NearbyRidersController.GetOnlineRaceRiderRankFunc = Controller.GetRiderRank;

            AltitudeChart = global::PeldaRia.UI.UIRect.Create<TrainingAltitudeChartView>(transform);
            Controller.AltitudeChartController = AltitudeChart.Controller as TrainingAltitudeChartController;

            FindRiderView = CreateRidersView();
            // Each edit of the search text is passed straight to Controller.SearchRiders. Clicking
            // a row skips to that rider by id.
            FindRiderView.SearchInputField.OnValueChanged.AddListener(Controller.SearchRiders);
            FindRiderView.Active = false;
            FindRiderView.RidersListView.RiderClickedAction = id => Controller.SkipToRider(id);
            FindRiderView.RidersListView.GetRiderRankFunc = Controller.GetRiderRank;

            currentValuesView = global::PeldaRia.UI.UIRect.Create<CurrentValuesView>(transform);
            Controller.CurrentValuesViewController = currentValuesView.Controller;
            // The current values view's connect-trainer action opens the device screen through the
            // controller.
            currentValuesView.ConnectTrainerAction = Controller.ShowDeviceScreen;

            // Created hidden at full screen size. It stays hidden until ShowCountDown activates
            // it.
            countDownLabel = LabelFactory.Create(transform, fontSize:CountDownTextsFontSize,
                typeFace:Sydenor.UI.Common.Consts.FontTypeFace.Proportional);
            countDownLabel.Font = Sydenor.UI.Common.Consts.Fonts.WorkSansBold;
            countDownLabel.name = "countDownLabel";
            countDownLabel.Color = Color.white;
            countDownLabel.Active = false;

            // Loaded once here and reused on every get-ready frame of the countdown.
            getReadyText = I18n.Training.Get("trainingCountdownGetReadyLabel");

            // FindRiderView was just set inactive, so this shows the experience view.
            experienceView.Active = ShouldShowExperience;

            shiftingView = global::PeldaRia.UI.UIRect.Create<ShiftingView>(transform, "shiftingView");
            // Sibling index 0 puts the shifting view behind all other children of the screen.
            shiftingView.SetSiblingIndex(0);
            // The braking view is reparented directly under this screen, laid out by
            // currentValuesView after the move, then placed right after shiftingView so it draws
            // just above it.
            brakingView = currentValuesView.GetBrakingView();
            
            brakingView.transform.parent = transform;
            currentValuesView.LayoutBrakingView();
            brakingView.SetSiblingIndex(shiftingView.GetSiblingIndex() + 1);
        }

        /// <summary>
        /// Must run before ToggleStatistics, ToggleFindRider or LayoutChildren, since they call
        /// into kudosView without a null check.
        /// </summary>
        public void InitKudosView(bool needMobileView)
        {
            kudosView = CreateKudosView(needMobileView);
        }
        
        /// <summary>
        /// Throws on a second call so that only one instructions view is created.
        /// </summary>
        public void InitInstructionsView ()
        {
            if (InstructionsView != null)
            {
                throw new Exception("InstructionsView already created, only one allowed on the screen");
            }

            InstructionsView = CreateInstructionslView();
        }

        /// <summary>
        /// Called every frame from Update. The base version only requests relayout, and overrides
        /// can add their own visibility rules.
        /// </summary>
        protected virtual void UpdateViewsVisibility()
        {
            NeedsLayoutChildren = true;
        }

        public override void UpdateReverseTrialIndicator(int elapsed, int max, UnitSystem unitSystem)
        {
            ReverseTrialIndicatorView.SetElapsedKm(elapsed, max, unitSystem);
        }

        /// <summary>
        /// Adds the controller component that the Controller property casts back to
        /// TrainingScreenController.
        /// </summary>
        protected override BaseTrainingScreenController CreateController()
        {
            return AddComponent<TrainingScreenController>();
        }

        protected override BaseTrainingExperienceView CreateExperienceView()
        {
            return global::PeldaRia.UI.UIRect.Create<RouteTrainingExperienceView>(transform);
        }

        protected override LevelUpRenderedTextureModelAnimatorView CreateLevelUpView()
        {
            return global::PeldaRia.UI.UIRect.Create<LevelUpRenderedTextureModelAnimatorView>(transform);
        }

        /// <summary>
        /// Coroutine that shows the Go text. It shrinks the text from scale 1.0 to 0.9 over one
        /// second, one step per frame, then hides the label. It stops early without touching the
        /// label if the label has been destroyed.
        /// </summary>
        private IEnumerator ShowStartText()
        {
            countDownLabel.Text = I18n.Training.Get("trainingCountdownGoLabel");
            countDownLabel.FontSize = CountDownTextsFontSize;

            var floatAnim = new FloatAnimation(0, StartCountDownTextEffectSizeChange,
                StartCountDownTextEffectDuration);
            while (!floatAnim.IsFinished)
            {
                if (countDownLabel.IsDestroyed())
                {
                    yield break;
                }

                // GetValue moves from 0 toward -0.1, so LayoutCountDown applies a scale of 1 +
                // value.
                LayoutCountDown((float)floatAnim.GetValue());
                yield return null;
            }

            if (countDownLabel.IsDestroyed())
            {
                yield break;
            }

            countDownLabel.Active = false;
        }

        /// <summary>
        /// Scales the label uniformly by 1 + ratio before laying it out. For example, a ratio of
        /// 0.45 gives a scale of 1.45 and -0.1 gives 0.9.
        /// </summary>
        private void LayoutCountDown(float ratio)
        {
            countDownLabel.gameObject.transform.localScale = Vector3.one * (1 + ratio);
            countDownLabel.Layout(0.5f,0.5f,0.5f,0.5f,0,0,0,0);
        }

        /// <summary>
        /// Called repeatedly with the seconds remaining and the full countdown length. It chooses
        /// get-ready text or a digit, and hands off to the Go animation once time is up.
        /// </summary>
        public void ShowCountDown(float timeToStart, float totalTime)
        {
            countDownLabel.Active = true;

            if (NumericCountDownDuration <= timeToStart)
            {
                countDownLabel.Text = getReadyText;
                // The ratio goes from 0 when the countdown starts to 1 when timeToStart reaches
                // NumericCountDownDuration. For example, with totalTime 10 and timeToStart 7: (10
                // - 7) / (10 - 4) = 0.5, so the scale is 1.05.
                var ratio = (totalTime - timeToStart) / (totalTime - NumericCountDownDuration);
                var change = Mathf.Lerp(CountDownGetReadyTextEffectSizeChange, 0, ratio);
                LayoutCountDown(change);
            }
            else
            {
                // For timeToStart 2.6 this shows "3". The fraction 0.6 times 0.5 gives a ratio of
                // 0.3, so the digit is drawn at 1.3 times its size and shrinks as the second
                // passes.
                countDownLabel.Text = $"{(int)timeToStart + 1}";
                countDownLabel.FontSize = CountDownFontSize;
                var ratio = (timeToStart - (int)timeToStart) * CountDownTextEffectSizeChange;
                LayoutCountDown(ratio);
            }

            // StartCoroutine runs ShowStartText up to its first yield right away, so in the same
            // call the digit text is replaced by Go at CountDownTextsFontSize.
            if (timeToStart <= 0 )
            {
                StartCoroutine(ShowStartText());
            }
        }

        /// <summary>
        /// Opens the warm-up dialog in event mode if none exists, then shows the remaining time
        /// formatted with TimeFormat.Style4.
        /// </summary>
        public void UpdateWarmUpCountdownDialog(double time)
        {
            if (warmUpDialog == null)
            {
                ShowWarmUpDialog(true);
            }

            warmUpDialog.SetCountDown(TimeFormatter.Format(time, TimeFormat.Style4));
        }

        /// <summary>
        /// Outside tutorial mode the menu button keeps its existing behaviour. In tutorial mode all
        /// its listeners are replaced, so it shows a close icon and triggers SkipTutorial instead.
        /// </summary>
        public void UpdateMainButton(bool tutorial)
        {
            if (!tutorial)
            {
                return;
            }

            menuButton.OnClick.RemoveAllListeners();
            menuButton.Image.Sprite = Resources.Load<Sprite>(CloseButtonIconPath);
            menuButton.Image.Size = new Vector2(20, 20);
            menuButton.OnClick.AddListener(Controller.SkipTutorial);
        }

        /// <summary>
        /// Tutorial mode hides the pause button entirely. Otherwise it shows a stop icon in race
        /// mode and a pause icon outside it, matching what PauseButtonClicked does.
        /// </summary>
        public void UpdatePauseButton(bool race, bool tutorial)
        {
            if (tutorial)
            {
                pauseButton.Active = false;
                return;
            }
            
            pauseButton.Active = true;

            var iconPath = race ? StopButtonIconPath : PauseButtonIconPath;
            pauseButton.Image.Sprite = Resources.Load<Sprite>(iconPath);
            // Halving the native size draws the sprite at half its pixel dimensions. For example,
            // a 64×64 sprite becomes 32×32.
            pauseButton.Image.Size = pauseButton.Image.NativeSize / 2;
        }

        /// <summary>
        /// Tutorial clicks are ignored. In race mode the button ends the ride instead of pausing,
        /// since a race cannot be paused here.
        /// </summary>
        private void PauseButtonClicked()
        {
            if (Controller.TutorialMode)
            {
                return;
            }
            
            if (Controller.IsRaceMode)
            {
                Controller.EndRide();
                return;
            }

            Controller.PauseOrResume();
        }

        protected override void Update()
        {
            base.Update();
            
            // These properties are assigned every frame, but they only request relayout when the
            // setting actually differs from the stored value.
            ShowNearbyRidersList = UserSettingsLocal.ShowNearbyRiders;
            
            ShowDetailAltitudeChart = UserSettingsRemote.ShowAltitudeDetail;

            // Derived from the dialog fields, so these flags follow whatever the Show and Hide
            // methods left in them.
            TrainingPausedDialogDisplayed = trainingPausedDialog != null || endTrainingConfirmationDialog != null;

            EndRideConfirmationDialogDisplayed = endTrainingConfirmationDialog != null;

            // The button works only while training runs and no cooldown or end dialog is open. An
            // open warm-up dialog blocks it except in race mode, where the button acts as stop.
            pauseButton.Interactable = (warmUpDialog == null || Controller.IsRaceMode) 
                                   && coolDownDialog == null 
                                   && Controller.TrainingRunning
                                   && endTrainingConfirmationDialog == null
                                   && endOnlineRaceConfirmationDialog == null;
            // Relayout is requested every frame through the virtual hook, so overrides can adjust
            // visibility before the next layout pass.
            UpdateViewsVisibility();
            
            if (FindRiderView != null)
            {
                UpdateFindRider();
            }
        }

        /// <summary>
        /// Does nothing while the search overlay is hidden. Otherwise it refreshes at most every
        /// 0.5 s. For example, after a refresh at 10.0 s, calls at 10.3 s return early and one at
        /// 10.5 s refreshes.
        /// </summary>
        private void UpdateFindRider()
        {
            if (!FindRiderView.Active)
            {
                return;
            }

            if (Clock.SecondsSince(this.findRiderLastUpdateTimestamp) < UpdateFindRiderListInterval)
            {
                return;
            }

            // The timestamp is stored before the refresh work, so the interval is measured from
            // the start of each refresh.
            this.findRiderLastUpdateTimestamp = Clock.Now;
            
            // The controller updates its list first, so GetRidersList returns fresh data that
            // replaces AllRiders before the visible rows are rebuilt.
            Controller.UpdateRidersListIfNeeded();
            FindRiderView.AllRiders = Controller.GetRidersList();
            FindRiderView.UpdateVisibleRiders();
        }
        
        /// <summary>
        /// The statistics and rider search overlays exclude each other: opening or closing
        /// statistics always closes rider search. Kudos is hidden while statistics show and offered
        /// again when they close. Layout runs immediately rather than waiting for the next frame.
        /// </summary>
        public virtual void ToggleStatistics()
        {
            StatisticsView.Active = !StatisticsView.Active;

            if (FindRiderView != null)
            {
                FindRiderView.Active = false;
            }

            OverlayToggled?.Invoke();
            
            // FindRiderView was just deactivated, so this makes the experience view visible again.
            UpdateExperienceViewVisibility();

            if (StatisticsView.Active)
            {
                kudosView.Controller.HideView();
            }
            else
            {
                kudosView.Controller.TryShowView();
            }
            
            LayoutChildren();
        }

        /// <summary>
        /// Flips the rider search overlay and always closes statistics. OverlayToggled fires only
        /// when FindRiderView exists.
        /// </summary>
        public virtual void ToggleFindRider()
        {
            if (FindRiderView != null)
            {
                FindRiderView.Active = !FindRiderView.Active;
                OverlayToggled?.Invoke();
                
                if (FindRiderView.Active)
                {
                    kudosView.Controller.HideView();
                    // Must come after activation, because ReloadRidersList ignores calls while the
                    // overlay is inactive.
                    ReloadRidersList(Controller.GetRidersList());
                }
                else
                {
                    kudosView.Controller.TryShowView();
                }
            }

            StatisticsView.Active = false;

            UpdateExperienceViewVisibility();
        }

        /// <summary>
        /// Ignored while the rider search overlay is missing or hidden, so list pushes from the
        /// controller cost nothing when nobody sees them.
        /// </summary>
        public void ReloadRidersList(List<Sydenor.UI.Training.RidersList.RiderWrapper> riders)
        {
            if (FindRiderView == null || !FindRiderView.Active)
            {
                return;
            }
            
            FindRiderView.ReloadRidersList(riders);
        }

        public void InitCurrentLapView(int currentLap, int totalLaps)
        {
            TrainingTimeView.SetLapIndicator(currentLap, totalLaps);
        }

        /// <summary>
        /// The top-centre widgets are stacked with experienceBottom as the next free y. It starts
        /// 17 below TrainingTimeView and moves down past the live segment view and the visible
        /// drafting indicator. For example, TrainingTimeView.Bottom 60 gives 77, and a live segment
        /// whose Bottom is 117 moves it to 127.
        /// </summary>
        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            
            if (currentValuesView != null)
            {
                currentValuesView.Layout(0, 0, 0, 0, TopCenterWidgetsMiddleInset, TopCenterWidgetsMiddleInset, 0, 0);
            }

            if (StatisticsView != null)
            {
                // The statistics overlay covers the whole screen from the origin.
                StatisticsView.Size = Size;
                StatisticsView.Position = Vector2.zero;
            }

            TrainingTimeView.Layout(0.5f, 0, 0.5f, 0, 0, 0, 0, 0);
            
            // menuButton is laid out before pauseButton because the pause button's offset is
            // computed from menuButton.Left.
            menuButton.Layout(1, 0, 1, 0, 0, TopCenterWidgetsMiddleInset, TopCenterWidgetsMiddleInset, 0);
            // The right offset tracks the menu button's left edge plus the inset. For example,
            // Width 1920 and menuButton.Left 1860 give an offset of 70, which keeps the pause
            // button beside the menu button.
            pauseButton.Layout(1, 0, 1, 0, 0, TopCenterWidgetsMiddleInset, Width - menuButton.Left + TopCenterWidgetsMiddleInset, 0);

            DetailAltitudeChart.Position = new Vector2(TopCenterWidgetsMiddleInset + UIUtils.GetSafeLeftOffset(), 120);
            // The experience view hangs below the menu button. A simple magnet view can later push
            // it further down.
            experienceView.Top = menuButton.Bottom + TopCenterWidgetsMiddleInset;
            experienceView.Right = Width - TopCenterWidgetsMiddleInset;
            float experienceBottom = TrainingTimeView.Bottom + TopCenterWidgetsTopInset;

            if (LiveSegmentProgressView != null && LiveSegmentProgressView.Active)
            {
                LiveSegmentProgressView.CenterX = Width / 2;
                LiveSegmentProgressView.Top = experienceBottom;
                experienceBottom = LiveSegmentProgressView.Bottom + TopCenterWidgetsMiddleInset;
            }

            DraftingIndicatorView.CenterX = Width / 2;
            DraftingIndicatorView.Top = experienceBottom;
            // The drafting indicator is always positioned, but it only takes space in the stack
            // while visible, so hiding it lets later widgets move up.
            if (DraftingIndicatorView.IsVisible)
            {
                experienceBottom = DraftingIndicatorView.Bottom + TopCenterWidgetsMiddleInset;
            }

            if (MagnetView != null)
            {
                // A detail magnet takes the next stack slot but does not advance experienceBottom.
                // LayoutNotificationView accounts for it separately.
                if (MagnetView is DetailMagnetView detailMagnetView)
                {
                    detailMagnetView.CenterX = Width / 2;
                    detailMagnetView.Top = experienceBottom;
                }
                else if (MagnetView is SimpleMagnetView simpleMagnetView)
                {
                    // A simple magnet sits at a fixed offset of 80 on the right. While active, it
                    // pushes the experience view below itself.
                    var magnetViewTopOffset = 80;
                    
                    simpleMagnetView.Layout(1,0,1,0,0,magnetViewTopOffset,TopCenterWidgetsMiddleInset,0);

                    if (simpleMagnetView.Active)
                    {
                        experienceView.Top = simpleMagnetView.Bottom + TopCenterWidgetsMiddleInset;
                    }
                }
            }

            // Runs after the stack is placed because the notification anchor reads the Bottom
            // values set above.
            LayoutNotificationView();

            // The nearby riders list moves from y 120 to 213 when the detail altitude chart,
            // placed at y 120, is active, so the two do not overlap.
            NearbyRidersView.Layout(0, 0, 0, 0, TopCenterWidgetsMiddleInset + UIUtils.GetSafeLeftOffset(),
                DetailAltitudeChart.Active ? 213 : 120, 0, 0);

            AltitudeChart.Width = Width;
            AltitudeChart.Layout(0, 1, 0, 1, 0, 0, 0, 0);

            // The countdown label spans the whole screen, and the countdown text is scaled inside
            // it.
            countDownLabel.Size = Size;

            if (splitResultsView != null)
            {
                splitResultsView.Layout(0, 1, 0, 1, TopCenterWidgetsMiddleInset, 0, 0, TopCenterWidgetsMiddleInset);
            }
            
            if (FindRiderView != null)
            {
                // The rider search view starts 230 from the left, is 240 narrower than the screen,
                // and takes the height the view reports.
                FindRiderView.Layout(0,0,0,0, 230, 0, 0, 0);
                FindRiderView.Size = new Vector2(Size.x - 240, FindRiderView.GetViewHeight());
            }
            
            if (lapCreatedView != null)
            {
                lapCreatedView.Layout(0.5f, 0.5f, 0.5f, 0.5f, 0, 0, 0, 0);
                // Placed second to last among the screen's children, so only the last child draws
                // over it.
                lapCreatedView.transform.SetSiblingIndex(transform.childCount - 2);
            }

            if (InstructionsView != null && InstructionsView.Active)
            {
                InstructionsView.Size = Size;
            }
            
            ReverseTrialIndicatorView.SetPrefferedSize();

            // The reverse trial indicator sits to the left of the experience view with a 70 unit
            // gap, 2 units above its top.
            ReverseTrialIndicatorView.Right = Width - experienceView.GetViewWidth() - 70;
            ReverseTrialIndicatorView.Top = experienceView.Top - 2;
            
            kudosView.Size = Size;
            kudosView.Layout(0, 0, 0, 0, 0, 0, 0, 0);

            // The shifting view hangs from the bottom of currentValuesView, 32 units up so the two
            // overlap.
            shiftingView.Left = currentValuesView.Left;
            shiftingView.Top = currentValuesView.Bottom - 32;
        }

        /// <summary>
        /// The notification is anchored below the lowest active stacked widget. An active detail
        /// magnet is checked first, then the visible drafting indicator, then the active live
        /// segment view. If none apply, it goes 17 below the training time view.
        /// </summary>
        protected override void LayoutNotificationView()
        {
            this.notificationView.CenterX = Width / 2;

            float topAnchor;
            if (MagnetView != null && MagnetView.Active && MagnetView is DetailMagnetView)
            {
                // we do not want to override space maintained for DetailMagnetView
                topAnchor = MagnetView.Bottom + TopCenterWidgetsMiddleInset;
            }
            else if (DraftingIndicatorView.IsVisible)
            {
                // The drafting indicator is checked before the live segment view because
                // LayoutChildren stacks it below that view.
                topAnchor = DraftingIndicatorView.Bottom + TopCenterWidgetsMiddleInset;
            }
            else if (LiveSegmentProgressView != null && LiveSegmentProgressView.Active)
            {
                topAnchor = LiveSegmentProgressView.Bottom + TopCenterWidgetsMiddleInset;
            }
            else
            {
                topAnchor = TrainingTimeView.Bottom + TopCenterWidgetsTopInset;
            }
            
            // A notification already on screen is only pushed down when the anchor moves below it,
            // never pulled up. Nothing shown, or a notification sitting above the anchor, snaps to
            // the anchor.
            if (!notificationView.IsNotificationShown || notificationView.Top < topAnchor)
            {
                notificationView.Top = topAnchor;
            }
            
            notificationView.CenterX = Width / 2;
        }

        /// <summary>
        /// Creates the splits view once and gives its controller to Controller. Later calls return
        /// while the view exists.
        /// </summary>
        public void ShowSplitsView()
        {
            if (splitResultsView != null)
            {
                return;
            }
            
            splitResultsView = global::PeldaRia.UI.UIRect.Create<SplitResultsView>(transform);
            Controller.SplitsController = splitResultsView.Controller;
            NeedsLayoutChildren = true;
        }

        /// <summary>
        /// The field is not cleared here. After Destroy takes effect, Unity's overloaded null
        /// comparison makes splitResultsView compare equal to null, so ShowSplitsView can create a
        /// new one.
        /// </summary>
        public void HideSplitsView()
        {
            if (splitResultsView == null)
            {
                return;
            }

            Destroy(splitResultsView.gameObject);
        }

        /// <summary>
        /// Tutorial mode always hides the indicator, whatever the caller asks.
        /// </summary>
        public void ToggleReverseTrialIndicator(bool show)
        {
            if (Controller.TutorialMode)
            {
                show = false;
            }
            
            ReverseTrialIndicatorView.Active = show;
        }

        /// <summary>
        /// No paused dialog appears in tutorial mode. Continue hides it and resumes training, while
        /// the destructive button finishes training and closes the screen.
        /// </summary>
        public void ShowTrainingPausedDialog()
        {
            if (Controller.TutorialMode)
            {
                return;
            }
            
            trainingPausedDialog = global::PeldaRia.UI.UIRect.Create<Design3Dialog>();
            trainingPausedDialog.SetTitle(I18n.Training.Get("trainingPausedDialogDescription"));
            trainingPausedDialog.CancelAction = () =>
            {
                HideDialog(trainingPausedDialog);
                Controller.ResumeTraining();
            };
            trainingPausedDialog.AddCancelButton(I18n.Training.Get("continueButton"));
            trainingPausedDialog.AddButton(I18n.Training.Get("endTrainingButton"), DialogActionStyle.Destructive,
                () =>
                {
                    HideDialog(trainingPausedDialog);
                    Controller.FinishTraining();
                    Controller.Close();
                });
            ShowDialog(trainingPausedDialog);
        }

        /// <summary>
        /// Stores the distance for OnTeleportConfirmationDialogContinue. Controller is told when
        /// the dialog opens, and again on both the cancel and continue paths.
        /// </summary>
        public void ShowTeleportConfirmationDialog(double distance)
        {
            this.teleportDialogDistance = distance;
            
            teleportConfirmationDialog = global::PeldaRia.UI.UIRect.Create<Design3Dialog>();
            teleportConfirmationDialog.SetTitle(I18n.Get("TeleportConfirmationDialogTitle"));
            teleportConfirmationDialog.CancelAction = OnTeleportConfirmationDialogCancel;
            teleportConfirmationDialog.AddCancelButton(I18n.Get("TeleportConfirmationDialogCancelButton"));
            teleportConfirmationDialog.AddButton(I18n.Get("TeleportConfirmationDialogContinueButton"),
                DialogActionStyle.Default, OnTeleportConfirmationDialogContinue);
            ShowDialog(teleportConfirmationDialog);
            
            Controller.OnOpenConfirmTeleportDialog();
        }

        public void OnTeleportConfirmationDialogCancel()
        {
            HideDialog(teleportConfirmationDialog);
            Controller.OnCloseConfirmTeleportDialog();
        }

        public void OnTeleportConfirmationDialogContinue()
        {
            HideDialog(teleportConfirmationDialog);
            // The stored distance is applied before the controller is told the dialog closed.
            Controller.SetMainRiderRouteDistance(this.teleportDialogDistance);
            Controller.OnCloseConfirmTeleportDialog();
        }

        /// <summary>
        /// Clearing the field makes Update stop reporting TrainingPausedDialogDisplayed, unless the
        /// end-training confirmation keeps it true.
        /// </summary>
        public void HideTrainingPausedDialog()
        {
            if (trainingPausedDialog == null)
            {
                return;
            }

            HideDialog(trainingPausedDialog);
            trainingPausedDialog = null;
        }

        /// <summary>
        /// Only one skip dialog exists at a time. "Yes" finishes training and closes, and "No" or
        /// cancelling just dismisses it.
        /// </summary>
        public void ShowSkipTutorialConfirmationDialog()
        {
            if (skipTutorialDialog != null)
            {
                return;
            }

            skipTutorialDialog = global::PeldaRia.UI.UIRect.Create<Design3Dialog>();
            skipTutorialDialog.SetTitle(I18n.Training.Get("skipTutorialDialogTitle"));
            skipTutorialDialog.AddCancelButton(I18n.General.Get("noButton"));
            skipTutorialDialog.AddButton(I18n.General.Get("yesButton"), DialogActionStyle.Default,
                () =>
                {
                    HideDialog(skipTutorialDialog);
                    Controller.FinishTraining();
                    Controller.Close();
                });
            skipTutorialDialog.SetCancellable();
            ShowDialog(skipTutorialDialog);
        }

        /// <summary>
        /// Shows a warning toast for 10 seconds and keeps a reference so that it can be hidden
        /// early.
        /// </summary>
        public void ShowGroupRideLeaderDisconnectedToast()
        {
            groupRideLeaderDisconnectedToast = ToastFactory.Create(ToastStyle.Warning,
                I18n.Training.Get("groupRideLeaderDisconnectedText"), TimeSpan.FromSeconds(10));
            groupRideLeaderDisconnectedToast.Show();
        }

        public void HideGroupRideLeaderDisconnectedToast()
        {
            if (groupRideLeaderDisconnectedToast != null)
            {
                groupRideLeaderDisconnectedToast.Hide();
                groupRideLeaderDisconnectedToast = null;
            }
        }

        /// <summary>
        /// Reuses an open warm-up dialog and only creates and shows it when none exists. Start
        /// finishes warm-up before starting training, and Leave finishes warm-up before closing.
        /// </summary>
        public void ShowWarmUpDialog(bool eventMode)
        {
            var createDialog = warmUpDialog == null;
            if (createDialog)
            {
                warmUpDialog = global::PeldaRia.UI.UIRect.Create<WarmUpDialog>();
                warmUpDialog.StartButtonAction = () =>
                {
                    Controller.FinishWarmUp();
                    Controller.StartTraining();
                };
                warmUpDialog.LeaveButtonAction = () =>
                {
                    Controller.FinishWarmUp();
                    Controller.Close();
                };
                warmUpDialog.ShowMenuAction = Controller.ShowMenu;
            }

            // In event mode the online race countdown title is used, or the group ride one when
            // GroupRideMode is set. The training name is set as the title on every call.
            if (eventMode)
            {
                var title = "onlineRaceCountdownDialogTitle";
                if (Controller.GroupRideMode)
                {
                    title ="groupRideCountDownDialogTitle";
                }
                warmUpDialog.SetOnlineRaceMode(I18n.Training.Get(title));
            }
            warmUpDialog.SetTitle(Controller.TrainingDisplayName);
            
            if (createDialog)
            {
                ShowDialog(warmUpDialog);
            }
        }
        
        public virtual void UpdateLapButton(bool isMultiLap)
        {
            NeedsLayoutChildren = true;
        }

        public void HideWarmUpDialog()
        {
            if (warmUpDialog == null)
            {
                return;
            }

            HideDialog(warmUpDialog);
            warmUpDialog = null;
        }

        /// <summary>
        /// Escape is handled only when this screen is on top. It closes the statistics overlay
        /// first, then rider search, and only otherwise opens the menu.
        /// </summary>
        public override void OnEscape()
        {
            if (!IsOnTop)
            {
                return;
            }

            if (StatisticsView != null && StatisticsView.Active)
            {
                ToggleStatistics();
            }
            else if (FindRiderView != null && FindRiderView.Active)
            {
                ToggleFindRider();
            }
            else
            {
                Controller.ShowMenu();
            }
        }

        /// <summary>
        /// No cooldown dialog is created while a cooldown or results dialog is already open.
        /// </summary>
        public void ShowCooldownDialog()
        {
            if (coolDownDialog != null || resultsDialog != null)
            {
                return;
            }

            coolDownDialog = global::PeldaRia.UI.UIRect.Create<CoolDownDialog>();
            coolDownDialog.FinishButtonAction = () =>
            {
                Controller.FinishCoolDown();
                Controller.Close();
            };
            ShowDialog(coolDownDialog);
        }

        public void HideCoolDownDialog()
        {
            // ResultsDialog is a CoolDownDialog, so whichever is open, results first, is hidden,
            // and both fields are cleared.
            CoolDownDialog dialog = resultsDialog != null ? resultsDialog : coolDownDialog;
            if (dialog == null)
            {
                return;
            }
            
            HideDialog(dialog);
            coolDownDialog = resultsDialog = null;
        }

        /// <summary>
        /// Async void: it awaits the next route from Controller. If there is none, it finishes
        /// training, closes, and sends a FailedToShowDialog event without awaiting it. The dialog
        /// type is always JustRide.
        /// </summary>
        public async void ShowRideNextDialog()
        {
            var dialogType = RideNextDialogType.RideNextDialogJustRide;
            var nextRoute = await Controller.GetRideNextRoute();
            if (nextRoute == null)
            {
                Controller.FinishTraining();
                Controller.Close();
                
                analyticEventManager
                    .CreateEventDataCollector<RideNextAnalyticsEventDataCollector>()
                    .WithType(RideNextType.Route)
                    .WithAction(RideNextAnalyticsActionType.FailedToShowDialog)
                    .WithConfirmed(false)
                    .WithRouteId(null)
                    .SendAsync().AsyncCall();

                return;
            }

            ShowRideNextView(dialogType, nextRoute);

            OnRideNextVariantShow?.Invoke();
        }

        /// <summary>
        /// The ride-next view fills the screen. Its main button ends the ride, finishes training
        /// and closes. The right button and the pedalling action both start the next route and
        /// differ only in which rideNextDialog.Controller call they make.
        /// </summary>
        private void ShowRideNextView(RideNextDialogType dialogType, RouteOverview nextRoute)
        {
            var rideNextDialog = global::PeldaRia.UI.UIRect.Create<RideNextView>(transform, "RideNextView");
            rideNextDialog.Position = Vector2.zero;
            rideNextDialog.Size = Size;
            var model = new RideNextDialogViewModel(nextRoute) { DialogType = dialogType };

            // The tutorial gets its own title key. Every other mode uses the default key.
            if (Controller.TutorialMode)
            {
                model.TitleText = I18n.Training.Get("nextRouteDialogTitle");
            }
            else
            {
                model.TitleText = I18n.Training.Get("nextRouteDialogTitleDefault");
            }

            rideNextDialog.Controller.Set(model);
            rideNextDialog.MainButtonClickAction = () =>
            {
                rideNextDialog.Controller.EndRide(nextRoute.Id).AsyncCall();
                Controller.FinishTraining();
                Controller.Close();
            };
            rideNextDialog.RightButtonClickAction = () =>
            {
                rideNextDialog.Controller.NextRide(nextRoute.Id).AsyncCall();
                Controller.RideNext(nextRoute);
            };
            rideNextDialog.RideNextAction = () =>
            {
                rideNextDialog.Controller.NextRideWithPedaling(nextRoute.Id).AsyncCall();
                Controller.RideNext(nextRoute);
            };
            
            ShowDialog(rideNextDialog);
        }

        public void ShowResultsDialog(List<UserSplitResultData> splitResults, UserSplitResultData userResult)
        {
            // An existing results dialog gets the new results and stays open; no other one is
            // created.
            if (resultsDialog != null)
            {
                resultsDialog.Controller.SetResults(splitResults, userResult);
                return;
            }

            // No results dialog is created while the end-online-race confirmation is open.
            if (endOnlineRaceConfirmationDialog != null)
            {
                return;
            }

            // Skipped when the list is empty and there is no user result. A null list compares as
            // not equal to 0 here, so it goes on to create the dialog.
            if (splitResults?.Count == 0 && userResult == null)
            {
                return;
            }

            // The results dialog replaces an open cooldown dialog, and the field is cleared so it
            // is not hidden twice.
            if (coolDownDialog != null)
            {
                HideDialog(coolDownDialog);
                coolDownDialog = null;
            }
            
            resultsDialog = global::PeldaRia.UI.UIRect.Create<ResultsDialog>();
            resultsDialog.FinishButtonAction = () =>
            {
                Controller.FinishCoolDown();
                Controller.Close();
            };
            resultsDialog.Controller.SetResults(splitResults, userResult);
            ShowDialog(resultsDialog);
        }

        /// <summary>
        /// For races, the title and button pick group ride, then time trial when OnlineRaceMode is
        /// off, then race. A non-race uses the training texts. Continue resumes training, and the
        /// destructive button finishes training and then starts cooldown for races or closes
        /// otherwise.
        /// </summary>
        public virtual void ShowEndTrainingConfirmationDialog(bool race)
        {
            var resumeButtonText = I18n.Training.Get("continueButton");
            var (title, actionButton) = race ? 
                Controller.GroupRideMode ? 
                    (I18n.Training.Get("endGroupRideConfirmationDialogTitle"), I18n.Training.Get("endGroupRideButton")) :
                    !Controller.OnlineRaceMode ? 
                        (I18n.Training.Get("endTimeTrialConfirmationDialogTitle"), I18n.Training.Get("endTimeTrialButton")) :
                        (I18n.Training.Get("endRaceConfirmationDialogTitle"), I18n.Training.Get("endRaceButton"))
                : 
                (I18n.Training.Get("endTrainingConfirmationDialogTitle"), I18n.Training.Get("endTrainingButton"));
            
            endTrainingConfirmationDialog = global::PeldaRia.UI.UIRect.Create<Design3Dialog>();
            endTrainingConfirmationDialog.SetTitle(title);
            endTrainingConfirmationDialog.CancelAction = () =>
            {
                HideDialog(endTrainingConfirmationDialog);
                Controller.ResumeTraining();
            };
            endTrainingConfirmationDialog.AddCancelButton(resumeButtonText);
            endTrainingConfirmationDialog.AddButton(actionButton, DialogActionStyle.Destructive, () =>
            {
                HideDialog(endTrainingConfirmationDialog);
                Controller.FinishTraining();
                if (race)
                {
                    Controller.StartCoolDown();
                }
                else
                {
                    Controller.Close();
                }
            });
            ShowDialog(endTrainingConfirmationDialog);
        }

        /// <summary>
        /// Has only one button, which force-closes the screen. It has no cancel action, so only
        /// HideEndOnlineRaceConfirmationDialog removes it.
        /// </summary>
        public void ShowEndOnlineRaceConfirmationDialog()
        {
            endOnlineRaceConfirmationDialog = global::PeldaRia.UI.UIRect.Create<Design3Dialog>();
            endOnlineRaceConfirmationDialog.SetTitle(I18n.Training.Get("doNotExitRaceTitle"));
            endOnlineRaceConfirmationDialog.AddButton(I18n.Training.Get("exitAnywayButton"), DialogActionStyle.Destructive,
                Controller.ForceClose);
            ShowDialog(endOnlineRaceConfirmationDialog);
        }

        /// <summary>
        /// Created once, and its resume action resumes from the saved position through Controller.
        /// </summary>
        public void ShowContinueOrRestartDialog()
        {
            if (resumeOrRestartDialog != null)
            {
                return;
            }
        
            resumeOrRestartDialog = global::PeldaRia.UI.UIRect.Create<ResumeOrRestartDialog>();
            resumeOrRestartDialog.ResumeAction = Controller.ResumeFromSavedPosition;
            ShowDialog(resumeOrRestartDialog);
        }
     
        /// <summary>
        /// Does nothing without the dialog. Otherwise the dialog is paused while the rider is not
        /// moving.
        /// </summary>
        public void CheckAndUpdateContinueOrRestartDialog(bool moving)
        {
            if (resumeOrRestartDialog == null)
            {
                return;
            }
            resumeOrRestartDialog.Paused = !moving;
        }

        /// <summary>
        /// Returns whether a dialog was actually hidden, so the caller can tell if anything was
        /// dismissed.
        /// </summary>
        public bool HideEndOnlineRaceConfirmationDialog()
        {
            if (endOnlineRaceConfirmationDialog == null)
            {
                return false;
            }

            HideDialog(endOnlineRaceConfirmationDialog);
            endOnlineRaceConfirmationDialog = null;
            return true;
        }

        /// <summary>
        /// A null lap shows nothing. Otherwise only a lap-created toast with the lap icon appears,
        /// and the lap's data is not shown.
        /// </summary>
        public void ShowLap(Lap lap)
        {
            if (lap == null)
            {
                return;
            }
            
            var toast = ToastFactory.Create(ToastStyle.Info.With(iconPath:"Images/Design3/Toast/icon-lap"), 
                I18n.Training.Get("trainingLapCreatedMessageText"));

            toast.Show();
        }

        public void ShowLap(Lap last, Lap best, int currentLap, int totalLaps)
        {
            // Each call creates a new lap view, lays it out on the next pass, and schedules
            // HideLapView after TopCenterWidgetsMiddleInset seconds, which is 10.
            lapCreatedView = global::PeldaRia.UI.UIRect.Create<LapCreatedView>(transform);
            lapCreatedView.Set(last, best, currentLap, totalLaps);
            NeedsLayoutChildren = true;
            Invoke(nameof(HideLapView), TopCenterWidgetsMiddleInset);
        }

        private void HideLapView()
        {
            if (lapCreatedView != null)
            {
                Destroy(lapCreatedView.gameObject);
            }
        }
        
        public void SetTrainingTime(double time)
        {
            TrainingTimeView.SetTrainingTime(time);
        }

        /// <summary>
        /// Does nothing without a warm-up dialog. Of the formatted values, only the time string,
        /// the third item, is shown along with the rider count.
        /// </summary>
        public void SetWarmUpData(double resistance, double heartRate, double time, int ridersCount)
        {
            if (warmUpDialog == null)
            {
                return;
            }
            (string, string, string) warmupData = FormatWarmupCooldownData(resistance, heartRate, time);

            var trainingTime = warmupData.Item3;
            warmUpDialog.SetTrainingTime(trainingTime);
            warmUpDialog.SetRidersCount(ridersCount);
        }

        public void SetCoolDownData(double resistance, double heartRate, double time)
        {
            // Writes to the results dialog when one is open, otherwise to the cooldown dialog, and
            // only the formatted time string is shown.
            CoolDownDialog dialog = resultsDialog != null ? resultsDialog : coolDownDialog;
            if (dialog == null)
            {
                return;
            }

            (string, string, string) cooldownData = FormatWarmupCooldownData(resistance, heartRate, time);

            var trainingTime = cooldownData.Item3;
            dialog.SetTrainingTime(trainingTime);
        }

        /// <summary>
        /// Reuses an existing view by showing it again. A new view is named and hidden immediately
        /// so that Show can animate it in. It is moved behind other children and triggers relayout
        /// so the stack makes room.
        /// </summary>
        public void ShowLiveSegmentProgressView(string segmentName, bool animated = false)
        {
            if (LiveSegmentProgressView != null)
            {
                LiveSegmentProgressView.Show(animated);
                return;
            }
            
            LiveSegmentProgressView = global::PeldaRia.UI.UIRect.Create<LiveSegmentProgressView>(transform, "LiveSegmentProgressView");
            LiveSegmentProgressView.SetName(segmentName);
            LiveSegmentProgressView.Hide(false);
            LiveSegmentProgressView.Show(animated);
            LiveSegmentProgressView.SetAsFirstSibling();
            NeedsLayoutChildren = true;
        }

        /// <summary>
        /// The view is destroyed and the field cleared only after the hide completes. The callback
        /// re-checks for null because the field may have been cleared by then.
        /// </summary>
        public void HideLiveSegmentProgressView(bool animated = false)
        {
            if (LiveSegmentProgressView == null)
            {
                return;
            }
            
            LiveSegmentProgressView.Hide(animated, () =>
            {
                if (LiveSegmentProgressView != null)
                {
                    Destroy(LiveSegmentProgressView.gameObject);
                    LiveSegmentProgressView = null;
                }
                NeedsLayoutChildren = true;
            });
        }

        /// <summary>
        /// Does nothing without the view. Otherwise it copies name, progress, remaining distance in
        /// the given unit system, and segment time formatted with TimeFormat.Style16.
        /// </summary>
        public void UpdateLiveSegmentProgressView(ActiveLiveSegment segment, UnitSystem unitSystem)
        {
            if (LiveSegmentProgressView == null)
            {
                return;
            }
         
            LiveSegmentProgressView.SetName(segment.SegmentName);
            LiveSegmentProgressView.SetProgress((float) segment.SegmentProgress);
            var distance = Sydenor.Backend.Utils.Units.FormatDistance(segment.RemainingDistance, unitSystem);
            LiveSegmentProgressView.SetDistance(distance);
            var time = TimeFormatter.Format(segment.SegmentTime, TimeFormat.Style16);
            LiveSegmentProgressView.SetTime(time);
        }

        private void UpdateExperienceViewVisibility()
        {
            experienceView.Active = ShouldShowExperience;
        }

        /// <summary>
        /// NaN resistance or heart rate becomes "N/A" instead of a formatted number. Time is always
        /// formatted with TimeFormat.Style1.
        /// </summary>
        private static (string, string, string) FormatWarmupCooldownData(double resistance, double heartRate, double time)
        {
            var resistanceFormatted = !double.IsNaN(resistance) ? Sydenor.Backend.Utils.Units.FormatPowerValue(resistance) : "N/A";
            var heartRateFormatted = !double.IsNaN(heartRate) ? Sydenor.Backend.Utils.Units.FormatHeartRateValue(heartRate) : "N/A";
            var timeFormatted = TimeFormatter.Format(time, TimeFormat.Style1);

            return (resistanceFormatted, heartRateFormatted, timeFormatted);
        }

        /// <summary>
        /// Empty hook in this class, for subclasses to override.
        /// </summary>
        public virtual void UpdateNavigation()
        {
        }
    }
}
