/*
 * Runs the on-screen interface for a ride along a route. LoadViews wraps each UXML element in a
 * widget object and wires those widgets to the RouteTrainingScreenController. Init then feeds the
 * widgets the ride settings and backend controllers, and SetNewTraining hands them the current
 * training and main rider, so the widgets LoadViews builds must exist before either call. The menu
 * can be opened from its button, from Escape or from PauseRide. Dialogs cover ending the ride,
 * warm-up, cooldown, teleport and app updates. The hidden-UI state is kept in step between
 * uiHidden, the customization manager's just-ride visibility flag and the menu's toggle callback.
 * A static entry point builds a second instance of this screen in mock mode to back the widget
 * customization screen.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ArApp.Bff.Model.Response;
using Sydenor.Backend.Activity.Model;
using Sydenor.Backend.Career;
using Sydenor.Backend.Career.Session;
using Sydenor.Backend.Device;
using Sydenor.Backend.DeviceSet;
using Sydenor.Backend.Friend.Model;
using Sydenor.Backend.Kudos;
using Sydenor.Backend.Recommendation.Model;
using Sydenor.Backend.Route;
using Sydenor.Backend.Training;
using Sydenor.Backend.Training.Customization;
using Sydenor.Backend.Training.Riders;
using Sydenor.Backend.Training.Riders.Checkers;
using Sydenor.Backend.Training.Route;
using Sydenor.Backend.Training.Settings;
using Sydenor.Backend.Translation;
using Sydenor.Backend.Tutorial.Model;
using Sydenor.Backend.User;
using Sydenor.Backend.User.Settings;
using Sydenor.UI.Common;
using Sydenor.UI.Common.ScreenSystem;
using Sydenor.UI.Device;
using Sydenor.UI.Device.Cycling;
using Sydenor.UI.ReverseTrial;
using Sydenor.UI.UIToolkit.Common;
using Sydenor.UI.UIToolkit.Common.Dialogs;
using Sydenor.UI.UIToolkit.Common.Elements;
using Sydenor.UI.UIToolkit.Common.Elements.Utils;
using Sydenor.UI.UIToolkit.RideNext;
using Sydenor.UI.UIToolkit.RideSettings.PacePartners;
using Sydenor.UI.UIToolkit.Training.Braking;
using Sydenor.UI.UIToolkit.Training.Career;
using Sydenor.UI.UIToolkit.Training.Climb;
using Sydenor.UI.UIToolkit.Training.Customization;
using Sydenor.UI.UIToolkit.Training.CesiumCredits;
using Sydenor.UI.UIToolkit.Training.CountDown;
using Sydenor.UI.UIToolkit.Training.Drafting;
using Sydenor.UI.UIToolkit.Training.FindRider;
using Sydenor.UI.UIToolkit.Training.FreeTier;
using Sydenor.UI.UIToolkit.Training.InRideInstructions;
using Sydenor.UI.UIToolkit.Training.Kudos;
using Sydenor.UI.UIToolkit.Training.Laps;
using Sydenor.UI.UIToolkit.Training.Magnet;
using Sydenor.UI.UIToolkit.Training.Main;
using Sydenor.UI.UIToolkit.Training.Menu;
using Sydenor.UI.UIToolkit.Training.MapZoom;
using Sydenor.UI.UIToolkit.Training.NearbyRiders;
using Sydenor.UI.UIToolkit.Training.Pause;
using Sydenor.UI.UIToolkit.Training.PacePartners;
using Sydenor.UI.UIToolkit.Training.Profile;
using Sydenor.UI.UIToolkit.Training.RideAlert;
using Sydenor.UI.UIToolkit.Training.RouteClimbs;
using Sydenor.UI.UIToolkit.Training.Shifting;
using Sydenor.UI.UIToolkit.Training.Split;
using Sydenor.UI.UIToolkit.Training.Time;
using Sydenor.UI.UIToolkit.Training.Tutorial;
using Sydenor.UI.Training;
using Sydenor.UI.Training.AR;
using Sydenor.UI.Training.Climbs;
using Sydenor.UI.Training.Map;
using Sydenor.UI.Training.RouteSegments;
using Sydenor.UI.Training.Splits;
using PeldaRia.Utils;
using UnityEngine;
using UnityEngine.UIElements;
using Task = System.Threading.Tasks.Task;

namespace Sydenor.UI.UIToolkit.Training
{
    /// <summary>
    /// Holds the widget wrappers for one route ride and forwards widget actions to its controller.
    /// The same class also serves as a throwaway preview inside the customization screen.
    /// </summary>
    public class RouteTrainingScreen : TrainingScreen, IRouteTrainingScreen
    {
        public override string AnalyticName => "route-training";

        /// <summary>
        /// Assigned in the Unity inspector and passed to the MainWidget constructor in LoadViews.
        /// </summary>
        [SerializeField]
        private MainWidgetIndicators mainWidgetIndicators;

        private VisualElement controlButtons;

        private Button menuButton;

        private VisualElement menuButtonNewIndicator;

        private MainWidget mainWidget;

        private TimeWidget trainingTimeWidget;

        private RouteProfileWidget profileWidget;

        private ClimbWidget climbWidget;

        private CareerWidget careerWidget;

        private NearbyRidersWidget ridersWidget;

        private KudosSimpleButtonWidget kudosButton;

        private RouteSegmentWidget routeSegmentWidget;

        private RouteSegmentBannerWidget routeSegmentBannerWidget;

        private RouteClimbWidget routeClimbWidget;

        private RouteClimbBannerWidget routeClimbBannerWidget;

        private BrakingWidget brakingWidget;

        private CountDownWidget countDownWidget;

        private FinishedPopUp finishedPopUp;

        private FreeTierWidget freeTierWidget;

        private RideAlertWidget rideAlert;

        private SplitWidget splitWidget;

        private ShiftingWidget shiftingWidget;

        private DraftingWidget draftingWidget;
        
        private LapResultWidget lapResultWidget;

        private LapButtonWidget lapButton;

        private InRideInstructionWidget instructionWidget;

        private MagnetWidget magnetWidget;

        private PauseButtonWidget pauseButtonWidget;

        private ShiftingControlWidget shiftingControlWidget;

        /// <summary>
        /// A plain element rather than a widget wrapper. LoadViews hides it, and it is shown when
        /// the main rider is banned. Its LinkButton joins keyboard navigation only while it is
        /// displayed.
        /// </summary>
        private VisualElement mainRiderBannedWidget;

        private VisualElement background;

        private CesiumCreditsWidget cesiumCreditsWidget;
        /// <summary>
        /// Displayed together with cesiumCreditsWidget, based on whether the route is a video
        /// route.
        /// </summary>
        private VisualElement cesiumCreditsSpacer;
        /// <summary>
        /// Gets the "strong" class whenever the credits are displayed.
        /// </summary>
        private VisualElement bottomGradient;

        private IUserSettingsManager userSettingsManager;
        
        private MapZoomWidget mapZoomWidget;

        /// <summary>
        /// Created in Init and given each new training in SetNewTraining. Calling SetNewTraining
        /// before Init would dereference null here.
        /// </summary>
        private PacePartnerObserver pacePartnerObserver;
        /// <summary>
        /// Set only in tutorial mode when a scenario exists, and null otherwise, which is why every
        /// use goes through "?.".
        /// </summary>
        private TutorialScreen tutorialScreen;

        /// <summary>
        /// Captured from the menu screen the first time OpenMenu creates it. It stays null until
        /// then, so CompAppToggleHideUI invokes it with "?.".
        /// </summary>
        private Action<bool> menuSetHideInterfaceToggle;
        /// <summary>
        /// Assigned in Init. OnSetHideUI, CompAppToggleHideUI and the menu's hide toggle all read
        /// or write the just-ride visibility flag through it.
        /// </summary>
        private IRideScreenCustomizationManager customizationManager;

        /// <summary>
        /// Set once in CreateController. Almost every method here reads it, so it must exist before
        /// LoadViews wires callbacks to it.
        /// </summary>
        private RouteTrainingScreenController Controller { get; set; }

        /// <summary>
        /// Looked up on the screen stack at each access. It returns null whenever no menu screen is
        /// on the stack, and OpenMenu uses that to decide whether to create one.
        /// </summary>
        private TrainingMenuScreen MenuScreen => UIController.Instance.ScreenStack.GetScreen<TrainingMenuScreen>();

        protected override void Awake()
        {
            base.Awake();

            // Set after the base Awake has run.
            KeepActive = true;
        }

        protected override void Update()
        {
            // The menu and control buttons are hidden while the countdown runs or a warm-up or
            // cooldown is active. Because the check is "!= true", a missing countdown widget
            // counts as not running.
            bool display = countDownWidget?.IsRunning != true &&
                           !Controller.IsWarmUpOrCoolDownActive;

            menuButton?.SetDisplay(display);
            controlButtons?.SetDisplay(display);
        }

        /// <summary>
        /// The visibility flag also reaches the route segment widget and, if the current dialog
        /// supports shifting, that dialog's shifting buttons. This keeps the on-screen and dialog
        /// shifting controls in step.
        /// </summary>
        public void ShowShiftingControls(bool display)
        {
            shiftingControlWidget?.SetDisplay(display);
            routeSegmentWidget.VirtualShiftingControlsVisible = display;

            if (CurrentDialog is IDialogWithShifting dialogWithShifting)
                dialogWithShifting.ShiftingButtonsEnabled = display;
        }

        public void Init(
            TrainingScreenSettings settings, 
            RidersUpdateResolver updateResolver, 
            HashSet<CareerTrainingSession> trainingSessions, 
            CareerManager careerManager, 
            RouteSegmentsController routeSegmentsController,
            RouteClimbsController routeClimbsController,
            IRideScreenCustomizationManager rideCustomizationManager, 
            ReverseTrialController reverseTrialController,
            SplitsController splitsController,
            TrainingARController arController,
            KudosManager kudosManager,
            IUserSettingsManager userSettingsManager,
            IRouteManager routeManager,
            DeviceSetManager deviceSetManager)
        {
            // The settings are stored first so the credits check near the end of Init can read
            // them.
            trainingScreenSettings = settings;
            this.userSettingsManager = userSettingsManager;

            trainingTimeWidget.Init(settings, splitsController);
            mainWidget.Init(Controller.RideScreenVariant, settings.Route);
            freeTierWidget.Init(reverseTrialController);
            // The leader id is null outside group rides, so only group rides pass a leader to the
            // profile widget.
            profileWidget.Init(settings.Route, updateResolver, settings.CanPinDrag(), routeSegmentsController, routeClimbsController,
                settings.GroupRide?.LeaderId, splitsController); 
            climbWidget.Init(Controller.RideScreenVariant, settings.Route);
            // The boolean argument is true only for races and group rides.
            ridersWidget.Init(Controller.RideScreenVariant, updateResolver, settings.Friends, settings.ActivityTrainingType is ActivityTrainingType.Race or ActivityTrainingType.GroupRide, settings.GroupRide?.LeaderId);
            careerWidget.Init(trainingSessions, careerManager);
            routeSegmentWidget.Init(routeSegmentsController, updateResolver, settings.Friends);
            routeSegmentBannerWidget.Init(routeSegmentsController);
            // This must run after both segment widgets have been initialised, since it links the
            // widget to the already-configured banner.
            routeSegmentWidget.SyncWithBanner(routeSegmentBannerWidget);
            routeClimbWidget.Init(routeClimbsController, rideCustomizationManager, Controller.RideScreenVariant);
            routeClimbBannerWidget.Init(routeClimbsController,rideCustomizationManager, Controller.RideScreenVariant);
            splitWidget.Init(splitsController);
            lapResultWidget.Init(splitsController);
            draftingWidget.Init(Controller.RideScreenVariant, settings.IsDraftingEnabled(userSettingsManager));
            // The extension method is called through its full static name. Its result tells the
            // lap button whether the ride has more than one lap.
            lapButton.Init(Controller.CreateLap, Backend.Training.Settings.TrainingScreenSettingsExtensions.IsMultiLap(settings), Controller.TutorialMode, rideCustomizationManager, Controller.RideScreenVariant);
            pauseButtonWidget.Init(rideCustomizationManager, Controller.RideScreenVariant);
            // Passes true in tutorial mode and null otherwise, so outside tutorials the kudos
            // button gets no forced value.
            kudosButton.Init(kudosManager, userSettingsManager, Controller.TutorialMode ? true : null);
            shiftingWidget.Init();
            instructionWidget.Init(settings, Controller.RideScreenVariant);
            magnetWidget.Init(updateResolver);
            shiftingControlWidget.Init(deviceSetManager);

            pauseButtonWidget.SetDisplay(Controller.IsPauseAllowed);

            bool isClassicRide = settings.IsClassicRide();
            // In a classic ride the UI starts hidden when the stored just-ride visibility flag is
            // false. For example, a flag of false gives SetHideUI(true).
            if (isClassicRide)
                SetHideUI(!rideCustomizationManager.GetJustRideUIVisibility());

            customizationManager = rideCustomizationManager;

            pacePartnerObserver = new PacePartnerObserver();

            if (Controller.TutorialMode)
                InitTutorial(settings.RideTutorialScenario);

            // The property pattern is false when the settings are null or the route is a video
            // route. In those cases the credits, the spacer and the map zoom stay hidden and the
            // gradient loses "strong".
            bool showCesiumCredits = trainingScreenSettings is { IsVideoRoute: false };
            cesiumCreditsWidget.SetDisplay(showCesiumCredits);
            cesiumCreditsSpacer.SetDisplay(showCesiumCredits);
            bottomGradient.EnableInClassList("strong", showCesiumCredits);
            mapZoomWidget?.SetDisplay(showCesiumCredits);

            // The argument is the "inactive" flag. Classic rides make the widgets active right
            // away, while other rides start inactive until SetNewTraining supplies a training.
            UpdateWidgetVisibility(!isClassicRide);
        }

        public override void SetNewTraining(IRealRiderTraining<BaseRouteRider> training)
        {
            // Null when no training is given, and each rider-based widget then receives null.
            BaseRouteRider rider = training?.MainRider;

            mainWidget.SetTraining(training);
            trainingTimeWidget.SetTraining(training);
            lapButton.SetTraining(training);
            instructionWidget.SetTraining(training);
            
            magnetWidget.SetTraining(training);
            
            profileWidget.SetRider(rider);
            
            climbWidget.SetRider(rider);
            
            ridersWidget.SetRider(rider);
            brakingWidget.SetRider(rider);
            draftingWidget.SetRider(rider);

            // The pace partner manager is passed along with the training so the observer can
            // follow the partners of this ride.
            pacePartnerObserver.SetTraining(training, Controller.PacePartnerManager);
            
            // A null training switches the widgets to their inactive state, and a real training
            // switches them to active.
            UpdateWidgetVisibility(training == null);

            // The tutorial starts playing only once a RouteTraining arrives. Other training types
            // leave it waiting.
            if (training is RouteTraining)
                tutorialScreen?.Play();

            // Polls the controller every 1000 ms and shows the dot on the menu button while the
            // pace partner edit option should be marked as new.
            menuButton.schedule.Execute(() => { menuButtonNewIndicator.SetDisplay(Controller.ShouldShowPacePartnerEditNewIndicator); }).Every(1000);
        }

        public override void OnEscape()
        {
            OpenMenu();
        }

        public override void PauseRide()
        {
            // don't open the dialog when user was asked "Start Over or Teleport" dialog as it overlays dialog already
            if (CurrentDialog is StartOverOrTeleportDialog)
                return;

            // don't open the "pause menu" when the tutorial is shown
            if (Screens.GetScreen<TutorialScreen>() != null)
                return;
            
            // In every other case the menu opens. OpenMenu then shows the paused state if the
            // controller reports a pause.
            OpenMenu();
        }

        private void OpenFindRiderScreen()
        {
            var screen = UitkScreensManager.Instance.InstantiateScreen<FindRiderScreen>();
            // The screen pulls the rider list through the controller's function. Picking a rider
            // jumps the view to that rider, and the close callback closes the ride menu unless the
            // ride is paused.
            screen.Init(Controller.GetRidersList, id =>
            {
                Controller.SkipToRider(id, false);
            }, () =>
            {
                MenuScreen?.CloseIfNotPaused();
            });
            Screens.Push(screen);
        }

        public void BringToFront()
        {
            // Removes every screen above this one, so the ride view becomes the top screen again.
            Screens.PopTo(this);
        }

        public override void SetHideUI(bool hide)
        {
            // Rider titles are forced through the map controller when there is one, and through
            // the AR controller otherwise. Showing the UI passes null, so titles are no longer
            // forced.
            base.SetHideUI(hide);

            // Rider titles are forced off while the UI is hidden
            if (Controller.MapController != null)
                Controller.MapController.ForceUpdateRiderTitles(hide ? false : null);
            else
                Controller.ARController?.ForceUpdateRiderTitles(hide ? false : null);
        }

        // Meant to be used by the Composition App. A single button controls both the UI visibility and sets the static flag
        public void CompAppToggleHideUI()
        {
            // The flag's current value is used directly as the "hide" argument. If the UI is
            // visible (flag true), OnSetHideUI(true) hides it and stores false, and the next call
            // reads false and shows it again.
            bool uiVisible = customizationManager.GetJustRideUIVisibility();
            OnSetHideUI(uiVisible);
            // Updates the menu's hide toggle so it matches the new state, but only if the menu has
            // been created at least once.
            menuSetHideInterfaceToggle?.Invoke(uiVisible);
        }
        
        protected override UitkScreenController CreateController()
        {
            // The same component is stored in both the base field and the typed property, so base
            // and derived code drive one controller.
            return baseController = Controller = gameObject.AddComponent<RouteTrainingScreenController>();
        }

        private TrainingMenuScreenContext CreateMenuScreenContext()
        {
            // Each button's leading flag is evaluated once, when the context is built. Because
            // OpenMenu only builds a context when it creates a new menu, later changes such as
            // pace partner edit permission are not picked up by a menu that is already open.
            var ctx = new TrainingMenuScreenContext()
            {
                SensorsButton = new(true, () => { Screens.Push(CyclingPairedDevicesScreenBase.CreateScreen(true)); }),
                SettingsButton = new TrainingMenuScreenContextButton(true, () => OpenSettingsScreen(Controller.Training.MainRider.RealityLevelModified)),
                CustomizeButton = new TrainingMenuScreenContextButton(true, () => OpenCustomizeScreen(Controller.RideScreenVariant, this)),
                EditPacePartners = new TrainingMenuScreenContextButton(Controller.PacePartnerEditAllowed, ShowRidePartnersScreen) { ShowNewIndicator = () => Controller.ShouldShowPacePartnerEditNewIndicator  },
                FindRiderButton = new TrainingMenuScreenContextButton(Controller.IsClassicRide, OpenFindRiderScreen),
                HideInterfaceToggle = new TrainingMenuScreenContextToggleButton(Controller.IsClassicRide)
                {
                    SetValue = OnSetHideUI,
                    GetValue = () =>
                    {
                        // Include hiding UI with the Composition App log. In this case uiHidden set to
                        // true but the static flag for just ride UI is false meaning that
                        // we're just hiding the UI from the Composition App log
                        bool justRideUI = customizationManager.GetJustRideUIVisibility();
                        // The toggle reads as on only when uiHidden is set and the just-ride flag
                        // is false. Hiding through OnSetHideUI meets both conditions, because it
                        // stores false in the flag.
                        return uiHidden && !justRideUI;
                    }
                },
                MapViewKeepNorthUpToggle = new TrainingMenuScreenContextToggleButton(Controller.ViewMode == TrainingViewMode.Map)
                {
                    SetValue = keepNorth => userSettingsManager.SaveRemoteSettingsIf(s =>
                    {
                        // Returning false when the value already matches tells
                        // SaveRemoteSettingsIf that nothing changed. Only a real change to
                        // MapViewKeepNorthUp returns true.
                        if (s.MapViewKeepNorthUp == keepNorth)
                            return false;
                        
                        s.MapViewKeepNorthUp = keepNorth;
                        return true;
                    }),
                    GetValue = () => userSettingsManager.GetRemoteSettings().MapViewKeepNorthUp
                },
                PauseButton = new TrainingMenuScreenContextButton((!Controller.Training.IsPrepared) && !Controller.IsCompetitiveMode, Controller.PauseTraining),
                ResumeButton = new TrainingMenuScreenContextButton(true, Controller.ResumeTraining),
                EndButton = new TrainingMenuScreenContextButton(true, Controller.EndRide) {
                    OverrideText = Controller.IsCompetitiveMode ? Controller.IsGroupRide ? I18n.Training.Get("endGroupRideButton") : I18n.Training.Get("endRaceButton") : I18n.Training.Get("endTheRideButton")
                }
            };
            
            return ctx;
        }

        protected override void LoadViews()
        {
            base.LoadViews();

            // Every lookup goes through AssertQ with a fixed element name, so the UXML must
            // contain all of these names.
            controlButtons = root.AssertQ("ControlButtons");
            menuButton = root.AssertQ<Button>("MenuButton");
            menuButtonNewIndicator = menuButton.AssertQ("NewIndicator");

            trainingTimeWidget = new TimeWidget(root.AssertQ("TimeWidget"));
            mainWidget = new MainWidget(root.AssertQ("MainWidget"), mainWidgetIndicators);
            // Dragging on the profile reports the new position through the controller's
            // ChangeMainRiderPosition callback.
            profileWidget = new RouteProfileWidget(root.AssertQ("RouteProfileWidget"), Controller.ChangeMainRiderPosition);
            climbWidget = new ClimbWidget(root.AssertQ("ClimbWidget"));
            careerWidget = new CareerWidget(root.AssertQ("CareerWidget"));

            ridersWidget = new NearbyRidersWidget(root.AssertQ("NearbyRidersWidget"));
            kudosButton = new KudosSimpleButtonWidget(root.AssertQ("KudosSimpleButtonWidget"));

            routeSegmentWidget = new RouteSegmentWidget(root.AssertQ("RouteSegmentWidget"));
            routeSegmentBannerWidget = new RouteSegmentBannerWidget(root.AssertQ("RouteSegmentBannerWidget"));
            routeClimbWidget = new RouteClimbWidget(root.AssertQ("RouteClimbWidget"));
            routeClimbBannerWidget = new RouteClimbBannerWidget(root.AssertQ("RouteClimbBannerWidget"));
            brakingWidget = new BrakingWidget(root.AssertQ("BrakingWidget"));

            countDownWidget = new CountDownWidget(root.AssertQ("CountDownWidget"));

            finishedPopUp = new FinishedPopUp(root.AssertQ("FinishedPopUp"));

            rideAlert = new RideAlertWidget(root.AssertQ("RideAlertWidget"));
            splitWidget = new SplitWidget(root.AssertQ("SplitWidget"));
            shiftingWidget = new ShiftingWidget(root.AssertQ("ShiftingWidget"));
            freeTierWidget = new FreeTierWidget(root.AssertQ("FreeTierWidget"));
            draftingWidget = new DraftingWidget(root.AssertQ("DraftingWidget"));
            lapResultWidget = new LapResultWidget(root.AssertQ("LapResultWidget"));
            lapButton = new LapButtonWidget(root.AssertQ("LapButtonWidget"));
            instructionWidget = new InRideInstructionWidget(root.AssertQ("InstructionWidget"));
            magnetWidget = new MagnetWidget(root.AssertQ("MagnetWidget"));
            pauseButtonWidget = new PauseButtonWidget(root.AssertQ("PauseButtonWidget"));
            shiftingControlWidget = new ShiftingControlWidget(root.AssertQ("ShiftingButtons"));
            mainRiderBannedWidget = root.AssertQ("LiveAntiCheatMainRiderBannedWidget");

            background = root.AssertQ("ScreenBackground");

            // The credits widget is built from two elements: the credits and the data attribution.
            cesiumCreditsWidget = new CesiumCreditsWidget(root.AssertQ("CesiumCreditsWidget"), root.AssertQ("CesiumDataAttributionWidget"));
            cesiumCreditsSpacer = root.AssertQ("CesiumCreditsSpacer");
            bottomGradient = root.AssertQ("BottomGradient");

            mapZoomWidget = new MapZoomWidget(root.AssertQ("MapZoomWidget"));

            // can't assign in UI controllers. Don't really want to keep an extra reference to the route climb widget
            routeClimbWidget.ProfileDetailRange = () => climbWidget.LastDistanceRange;
            // When the segment widget becomes visible, the route climb widget is suppressed, so
            // the two never compete for the same space. The banner pair on the next line follows
            // the same rule.
            routeSegmentWidget.WidgetVisibilityChanged = visible => routeClimbWidget.SuppressWidget = visible;
            routeSegmentBannerWidget.WidgetVisibilityChanged = visible => routeClimbBannerWidget.SuppressWidget = visible;
            
            // The banned notice, the countdown and the finished pop-up start hidden. The methods
            // below show them when needed.
            mainRiderBannedWidget.SetDisplay(false);
            countDownWidget.SetDisplay(false);
            finishedPopUp.SetDisplay(false);

            menuButton.Clicked(OpenMenu);

            // The pause button event goes straight to the controller, not through OpenMenu.
            pauseButtonWidget.OnPauseClicked += Controller.PauseTraining;

            shiftingControlWidget.SetActions(() => Controller.HandleIncrease(), () => Controller.HandleDecrease());

            mapZoomWidget.SetActions(() => Controller.MapZoomIn(), () => Controller.MapZoomOut());

            // The controller asks the profile widget whether the player marker is being dragged,
            // through this function, instead of holding a reference to the widget.
            Controller.CurrentlyDraggingPlayerPositionFunc = () => profileWidget.DraggingPlayerPosition;

            // Widgets start inactive until Init or SetNewTraining changes their state.
            UpdateWidgetVisibility(true);

            menuButtonNewIndicator.SetDisplay(false);
        }

        protected override void UpdateWidgetVisibility(bool inactive)
        {
            base.UpdateWidgetVisibility(inactive);

            // The menu button follows the uiHidden state through the "ui-hidden" class, since the
            // base method does not cover this element.
            menuButton.EnableInClassList("ui-hidden", uiHidden);
        }

        protected override void SetUpNavigation(UitkNavigation navigationToSet)
        {
            // The menu button gets default focus.
            navigationToSet.Default = menuButton;

            var widgetsToNavigateTo = new UitkTemplateScript[]
            {
                ridersWidget,
                profileWidget,
                kudosButton,
                lapButton,
                pauseButtonWidget,
                shiftingControlWidget,
                mapZoomWidget
            };

            // Only widgets that are currently visible become navigation targets. The cast yields
            // null for widgets that do not implement ITrainingScreenWidget, and that null is
            // passed on to IsWidgetVisible.
            List<VisualElement> navTargets = widgetsToNavigateTo
                .Where(x => IsWidgetVisible(x as ITrainingScreenWidget))
                .Select(x => x.Root)
                .ToList();

            navTargets.Add(menuButton);

            // menu must be a special exception because it is in a different screen and its nav cannot be set in the controller

            var menuNav = menuButton.Navigation(navigationToSet);

            menuNav.Left(navTargets); // adding everything so that it's easier to navigate back to menu
            menuNav.Down(navTargets);
            
            // The ban notice's link button becomes reachable only while the notice is displayed,
            // and it can move right or down to any other target.
            if (mainRiderBannedWidget.GetDisplay())
            {
                var banButton = mainRiderBannedWidget.AssertQ<Button>("LinkButton");
                navTargets.Add(banButton);
                
                var banButtonNav = banButton.Navigation(navigationToSet);
                banButtonNav.Right(navTargets);
                banButtonNav.Down(navTargets);
            }

            // Each listed widget gets nested navigation with the whole target list in all four
            // directions.
            foreach (UitkTemplateScript widget in widgetsToNavigateTo)
                widget.AutoNestedNavigation(navigation, navTargets, navTargets, navTargets, navTargets);
        }

        private void OpenMenu()
        {
            // A soft-disabled menu button blocks every way of opening the menu, including Escape
            // and PauseRide, because they all come through here.
            if (!menuButton.IsSoftEnabled())
                return;
            
            TrainingMenuScreen menuScreen = MenuScreen;
            
            // If the menu was already on the stack, it is reused rather than created again.
            bool menuWasVisible = menuScreen != null;
            
            if (menuScreen == null)
            {
                menuScreen = UitkScreensManager.Instance.InstantiateScreen<TrainingMenuScreen>();
                // A new menu gets a freshly built context. Its hide-toggle setter is stored so
                // CompAppToggleHideUI can update it later.
                menuScreen.Init(CreateMenuScreenContext());

                menuSetHideInterfaceToggle = menuScreen.SetHideInterfaceToggle;
            }
            
            // If the menu is already open, screens above it are cleared. Otherwise screens above
            // this ride screen are cleared before the new menu is pushed. TutorialScreen is given
            // as the predicate.
            Screens.PopAbove(menuWasVisible ? menuScreen : this, x => x is TutorialScreen);

            if (!menuWasVisible)
            {
                Screens.Push(menuScreen);
            }
            
            // When paused, the menu first receives the pause statistics and then switches into
            // paused mode. Otherwise it is switched out of paused mode.
            if (Controller.IsPaused)
            {
                menuScreen.SetPauseData(Controller.GetPausedStats());
                menuScreen.SetPaused(true);
            }
            else
            {
                menuScreen.SetPaused(false);
            }
        }

        public void ShowEndTrainingConfirmationDialog(Action continueAction, Action endAction)
        {
            string dialogTitle;
            // The description defaults to null and the cancel text defaults to the general
            // "continue" label. Only the race branch overrides both.
            string dialogDescription = null;
            string dialogCancelText = I18n.General.Get("continueButton");
            string dialogEndText;

            if (Controller.IsCompetitiveMode)
            {
                if (Controller.IsGroupRide)
                {
                    dialogTitle = I18n.Training.Get("endGroupRideConfirmationDialogTitle");
                    dialogEndText = I18n.Training.Get("endGroupRideButton");
                }
                else
                {
                    dialogTitle = I18n.Training.Get("endRaceConfirmationDialogTitle");
                    dialogDescription = I18n.Get("EndRaceDialogDescription");
                    dialogCancelText = I18n.Get("EndRaceDialogContinue");
                    dialogEndText = I18n.Training.Get("endRaceButton");
                }
            }
            else if (Controller.TutorialMode)
            {
                dialogTitle = I18n.Get("TutorialEndDialogTitle");
                dialogCancelText = I18n.Get("TutorialEndDialogNo");
                dialogEndText = I18n.Get("TutorialEndDialogYes");
            }
            else
            {
                // Outside races, group rides and tutorials, no confirmation is shown and the end
                // action runs at once. A null endAction then does nothing.
                endAction?.Invoke();
                return;
            }
            
            // The cancel button runs continueAction, and the danger-styled button runs endAction.
            var dialog = new SimpleUitkDialog(dialogTitle, dialogDescription,
                new SimpleUitkDialog.ButtonDefinition(SimpleUitkDialog.ButtonStyle.Default, dialogCancelText, continueAction),
                new SimpleUitkDialog.ButtonDefinition(SimpleUitkDialog.ButtonStyle.Danger, dialogEndText, endAction));
            
            ShowDialog(dialog);
        }


        public void InitContinueFromLastPositionDialog(ITraining training, PedalingChecker pedalingChecker, Action onStartOverAction, Action onContinueAction)
        {
            // Without a pedaling checker, no dialog appears and neither the start-over nor the
            // continue action runs.
            if (pedalingChecker is null)
                return;

            ContinueFromLatestPositionOnRouteDialog dialog = new(training, pedalingChecker, onStartOverAction, onContinueAction);
            ShowDialog(dialog);
        }

        public void ShowEndOnlineRaceConfirmationDialog()
        {
            // The dialog has only one button, which force-closes the ride. It is tagged with an Id
            // so it can be identified.
            var dialog = new SimpleUitkDialog(
                I18n.Training.Get("doNotExitRaceTitle"), null,
                new SimpleUitkDialog.ButtonDefinition(SimpleUitkDialog.ButtonStyle.Danger, I18n.Training.Get("exitAnywayButton"), Controller.ForceClose))
            {
                Id = "doNotExitRaceTitle"
            };
            ShowDialog(dialog, false);
        }

        public void ShowUpdateRequiredDialog()
        {
            // The "later" button has no action, so it only dismisses the dialog. The highlighted
            // button asks the controller to update the app.
            var dialog = new SimpleUitkDialog(I18n.General.Get("updateRequiredDialogTitle"), null,
                new SimpleUitkDialog.ButtonDefinition(SimpleUitkDialog.ButtonStyle.Default, I18n.General.Get("laterButton"), null),
                new SimpleUitkDialog.ButtonDefinition(SimpleUitkDialog.ButtonStyle.Highlight, I18n.General.Get("updateButton"), Controller.UpdateApp));
            ShowDialog(dialog, true);
        }

        public void ShowTeleportConfirmationDialog(Action confirmAction, Action cancelAction)
        {
            // The highlighted "don't move" button is mapped to cancelAction, and the plain "move
            // anyway" button is mapped to confirmAction.
            var dialog =
                new SimpleUitkDialog(I18n.Get("TeleportConfirmationDialogTitleLabel"),
                    I18n.Get("TeleportConfirmationDialogDescription"),
                    new SimpleUitkDialog.ButtonDefinition(SimpleUitkDialog.ButtonStyle.Highlight,
                        I18n.Get("TeleportConfirmationDialogDontMoveButton"), cancelAction),
                    new SimpleUitkDialog.ButtonDefinition(SimpleUitkDialog.ButtonStyle.Default,
                        I18n.Get("TeleportConfirmationDialogMoveAnywayButton"), confirmAction));

            ShowDialog(dialog);
        }

        public void ShowRideAlert(RideAlertData data)
        {
            // The alert is handed to the widget's own queue instead of being shown directly.
            rideAlert.PushAlert(data);
        }

        public void ShowWarmUp(RouteTraining training, WarmupTraining warmup, bool isEvent)
        {
            // The reality-level flag is read once, when the dialog opens, and the settings
            // callbacks use that saved value.
            bool realityLevelChanged = Controller.Training.MainRider.RealityLevelModified;
            
            if (!isEvent)
            {
                // Outside events, the time-trial warm-up dialog gets StartTraining so the rider
                // can start. The event dialog has no start action and instead shows the
                // controller's seconds-to-start countdown.
                ShowDialog(new TimeTrialWarmUpDialog(training, warmup, Controller.StartTraining, Controller.EndRide, () => OpenSettingsScreen(realityLevelChanged),
                    this, Controller.HandleIncrease, Controller.HandleDecrease));
            }
            else
            {
                ShowDialog(new RaceWarmUpDialog(training, warmup, Controller.EndRide, () => Controller.SecondsToStart, () => OpenSettingsScreen(realityLevelChanged),
                    this, Controller.HandleIncrease, Controller.HandleDecrease));
            }
        }
        
        public void HideWarmUp()
        {
            // Only a warm-up dialog is closed. Any other current dialog stays open.
            if (CurrentDialog is TimeTrialWarmUpDialog or RaceWarmUpDialog)
                HideCurrentDialog();
        }

        public void ShowCooldown(CooldownTraining cooldown, SplitsController splitsController, bool isRace)
        {
            if (Controller.Training.MainRider.IsAtFinish)
            {
                var dialog = new RaceCoolDownDialog(cooldown, Controller.EndRide, Controller.HandleIncrease, Controller.HandleDecrease);
                // The race cooldown dialog is used when the rider is at the finish and either
                // results are already available or the ride is a race. It then refreshes whenever
                // finish split results update.
                if (dialog.SetResults(splitsController.FinishSplitResults, splitsController.CurrentUserFinishSplitResult) || isRace)
                {
                    splitsController.OnFinishSplitUpdateAction += (List<UserSplitResultContractData> all, UserSplitResultContractData user) =>
                    {
                        dialog.SetResults(all, user);
                    };
                    ShowDialog(dialog);
                    return;
                }
            }

            // Riders not at the finish, and non-race rides without finish results, get the plain
            // cooldown dialog.
            ShowDialog(new CoolDownDialog(cooldown, Controller.EndRide, Controller.HandleIncrease, Controller.HandleDecrease));
        }

        public void HideCooldown()
        {
            // Only one of the two cooldown dialogs is closed, so other dialogs are left alone.
            if (CurrentDialog is CoolDownDialog or RaceCoolDownDialog)
                HideCurrentDialog();
        }

        public override void StartCountDown(ITraining training, float newCountDown, Func<float, bool> onCountDownUpdateFunc = null)
        {
            // Widgets go inactive during the countdown. Update also hides the menu and control
            // buttons while the countdown is running.
            UpdateWidgetVisibility(true);
            countDownWidget.Start(training, newCountDown, onCountDownUpdateFunc);
        }

        public override void ShowFinishedPopUp(Func<Task> finishedAction = null)
        {
            // The tutorial, if any, is asked to quit before the pop-up appears.
            tutorialScreen?.TryQuitOnEndRide();

            finishedPopUp.Start(finishedAction);
            UpdateWidgetVisibility(true);
        }

        public static void OpenCustomizeScreen(RideScreenVariant variant = RideScreenVariant.Route,
            RouteTrainingScreen activeTrainingScreen = null)
        {
            // A second RouteTrainingScreen is built and pushed only to preview the widget layout.
            // Its controller is destroyed right after mock initialisation.
            RouteTrainingScreen mockedTraningScreen = UitkScreensManager.Instance.InstantiateScreen<RouteTrainingScreen>();
            mockedTraningScreen.name += $"(Customization mock)";
            Screens.Push(mockedTraningScreen);
            mockedTraningScreen.InitMockMode(variant);
            DestroyImmediate(mockedTraningScreen.BaseController);

            CustomizationScreen customizationScreen = UitkScreensManager.Instance.InstantiateScreen<CustomizationScreen>();
            // Only widgets that are displayed in the mock are offered for customization, and the
            // in-ride instruction widget is excluded.
            List<UitkTemplateScript> widgetsToCustomize = mockedTraningScreen.Widgets.OfType<UitkTemplateScript>()
                .Where(x => x.GetDisplay() && x is not InRideInstructionWidget).ToList();
            customizationScreen.SetWidgets(variant, widgetsToCustomize);
            customizationScreen.OnClose = () =>
            {
                mockedTraningScreen.Close();

                if (activeTrainingScreen == null)
                    return;

                // On close, the mock is closed and, when the screen was opened from a live ride,
                // that ride's widget visibility is recalculated. Its affected widgets are then
                // told to reload their customization.
                activeTrainingScreen.UpdateWidgetVisibility(activeTrainingScreen.TrainingUiInactive);

                // would be nice to have Widgets and Drawables in a unified list
                activeTrainingScreen.Widgets.OfType<ICustomizableAffected>().ToList()
                    .ForEach(w => w.OnCustomizeUpdate());
            };
            customizationScreen.OnWidgetVisibilityUpdate = () =>
            {
                // Each visibility change made in the customization screen updates the mock
                // preview, keeping its current inactive state.
                mockedTraningScreen.UpdateWidgetVisibility(mockedTraningScreen.TrainingUiInactive);
            };

            Screens.Push(customizationScreen);
        }

        public void ShowRidePartnersScreen()
        {
            var screen = Screens.Create<RidePartnerManagementScreen>();
            // The screen is scoped to the current route and uses the controller's pace partner
            // manager.
            screen.Init(Controller.Training.RouteId, true, Controller.PacePartnerManager);
            screen.OpenedFromRideMenu();
            Screens.Push(screen);
        }

        public void ShowRideNextScreen(RideNextRecommendationViewModel data)
        {
            RideNextScreen rideNextScreen = UitkScreensManager.Instance.InstantiateScreen<RideNextScreen>();
            rideNextScreen.Init(data);

            // Each choice first closes the ride-next screen and then runs the chosen controller
            // action.
            void Close(Action action)
            {
                rideNextScreen.Close();
                action();
            }

            rideNextScreen.OnEnd += () => Close(Controller.Close);
            rideNextScreen.OnRideAgain += () => Close(Controller.RideRouteAgain);
            rideNextScreen.OnRideRoute += id => Close(() => Controller.RideNextRoute(id));
            rideNextScreen.OnRideWorkout += (workoutId, routeId) => Close(() => Controller.RideNextWorkout(workoutId, routeId));

            Screens.Push(rideNextScreen);
        }

        public override void HandleUserBanned(string userName, bool isMainRider)
        {
            // A ban of the main rider shows a lasting notice on this screen, while a ban of any
            // other rider shows only a toast with their name.
            if (isMainRider)
            {
                ShowMainRiderBannedWidget();
            }
            else
            {
                ShowRiderBannedToast(userName);
            }
        }
        
        private void ShowMainRiderBannedWidget()
        {
            // The nearby riders list is hidden, and the ban notice appears in its place.
            ridersWidget.SetDisplay(false);

            mainRiderBannedWidget.AssertQ<Button>("LinkButton").Clicked(Controller.OpenUserBannedLink);

            mainRiderBannedWidget.SetDisplay(true);

            // The notice is shown before ReScan. SetUpNavigation checks the notice's display to
            // decide whether its link button joins the navigation targets.
            ReScan();
        }

        private void InitMockMode(RideScreenVariant variant)
        {
            // Switches the screen into preview mode and gives it a background image, since no ride
            // view is behind it.
            mockMode = true;
            
            root.AssertQ("ScreenBackground").AddToClassList("background-image");
            
            Widgets.OfType<ICustomizableMock>().ForEach(x => x.MockInit(variant));

            // In the preview, a reload of the climb widget also refreshes the lap and pause
            // buttons.
            climbWidget.OnCustomizeReload += () => ((ICustomizableAffected)lapButton).OnCustomizeUpdate();
            climbWidget.OnCustomizeReload += () => ((ICustomizableAffected)pauseButtonWidget).OnCustomizeUpdate();
            
            // Passing false makes the widgets active, so the preview shows them as they look
            // during a ride.
            UpdateWidgetVisibility(false);

            // The camera button, the info label and the instruction widget are hidden in the
            // preview. controlButtons is accessed with "?.".
            TryHideMockWidget(controlButtons?.Q<Button>("CameraButton"));
            TryHideMockWidget(controlButtons?.Q("InfoLabel"));
            TryHideMockWidget(instructionWidget.Root);
        }

        private void OnSetHideUI(bool hide)
        {
            // Keep the classic ride UI flag in sync with the manually toggled UI state
            customizationManager.SetJustRideUIVisibility(!hide);
            // The flag is stored before the UI changes. For example, hide = true stores false, and
            // the menu toggle then reads as on.
            SetHideUI(hide);
        }

        private void InitTutorial(RideTutorialScenario scenario)
        {
            // Without a scenario, no tutorial screen is created and tutorialScreen stays null, so
            // every later tutorial call does nothing.
            if (scenario == null)
                return;
            
            tutorialScreen = UitkScreensManager.Instance.InstantiateScreen<TutorialScreen>();
            // Ending the tutorial closes the ride through the controller. The tutorial is pushed
            // above this screen but only starts playing once SetNewTraining receives a
            // RouteTraining.
            tutorialScreen.Init(Controller, scenario, Controller.Close);
            
            Screens.Push(tutorialScreen);
        }
    }
}
