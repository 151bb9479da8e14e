/*
 * Builds the cycling device pairing screen. It shows one source panel per device role; each panel
 * is created by the platform subclass through CreateDeviceSourceView and registered with a
 * PairedDevicesScreenController that handles its change button. The power and classic-trainer
 * panels form a left column and the other sources a right column. The shifting panel is laid out
 * and navigable only while VirtualShiftingCompatible is true. In first-ride mode the save button
 * turns into a start-ride button that Update enables or disables about every half second,
 * depending on whether a power source is set and no training is running.
 */
using Caliburn.Micro;
using Sydenor.Backend.Device;
using Sydenor.Backend.DeviceSet;
using Sydenor.Backend.Translation;
using Sydenor.Backend.User;
using Sydenor.Backend.User.Settings;
using Sydenor.UI.Common;
using Sydenor.UI.Common.Buttons;
using Sydenor.UI.Common.Consts;
using Sydenor.UI.Common.Factories;
using Sydenor.UI.Common.Navigation;
using Sydenor.UI.Common.ScreenSystem;
using Sydenor.UI.Common.Screens;
using Sydenor.UI.Common.Styles;
using Sydenor.UI.Device.Cycling.PlatformSpecific;
using Sydenor.UI.Sys.RemoteAnalytics;
using PeldaRia.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Sydenor.UI.Device.Cycling
{
    public abstract class CyclingPairedDevicesScreenBase : BaseScreen, IScaling<DashboardScaling>
    {
        protected const float Inset = 40f;

        private const float RightPanelSpacing = 16f;
        /// <summary>
        /// Half of the height left after the title, the inset and a 194-unit reserve, since two
        /// panels stack in the left column: with Height 1000 and a 100-high title,
        /// (1000-100-40-194)*0.5 = 333. The width is Inset*17 = 680.
        /// </summary>
        private Vector2 LeftPanelSize => new Vector2(Inset * 17, (Height - titleView.Height - Inset - 194) * 0.5f);
        /// <summary>
        /// Splits the remaining height over three right-column panels, or four with shifting, after
        /// removing the gaps between them and a 106-unit reserve. With Height 1000 and a 100-high
        /// title this gives (1000-100-40-32-106)/3 ≈ 240.7, or (1000-100-40-48-106)/4 = 176.5 with
        /// shifting shown.
        /// </summary>
        private Vector2 RightPanelSize => new Vector2(Inset * 17, (Height - titleView.Height - Inset - (VirtualShiftingCompatible ? 3 : 2) * RightPanelSpacing - 106) / (VirtualShiftingCompatible ? 4 : 3));
        Vector2Int? IScaling.MinimumReferenceResolution => new Vector2Int(1600, 512);

        protected DeviceSourceViewBase powerSourceView;
        protected DeviceSourceViewBase speedSourceView;
        protected DeviceSourceViewBase heartRateSourceView;
        protected DeviceSourceViewBase cadenceSourceView;
        protected DeviceSourceViewBase controllableSourceView;
        protected DeviceSourceViewBase shiftingSourceView;
        
        private UILabel orLabel;
        
        private UINavigation navigation;
        
        protected SimpleButton saveAndCloseButton;
        protected SimpleButton helpButton;
        
        private PairedDevicesScreenController Controller { get; set; }
        private DeviceSetManager deviceSetManager;
        /// <summary>
        /// Clock time of the last CheckIfAbleToFirstRide run; Update compares against it to
        /// throttle the check.
        /// </summary>
        private System.TimeSpan updateValueTimestamp;
        private IUserSettingsManager userSettingsManager;
        protected DevicesTitleView titleView;
        
        /// <summary>
        /// Set only by SetFirstRide once all its checks pass. It turns on the polling in Update and
        /// changes what StartRide does.
        /// </summary>
        private bool firstRide;

        private bool virtualShiftingCompatible;

        public bool VirtualShiftingCompatible
        {
            get => virtualShiftingCompatible;
            // Does nothing when the value is unchanged. Otherwise it shows or hides the shifting
            // panel, flags a relayout and rebuilds navigation so the panel's button joins or
            // leaves it. It touches shiftingSourceView and navigation, so Initialize must have run
            // first.
            set
            {
                if (virtualShiftingCompatible != value)
                {
                    virtualShiftingCompatible = value;
                    shiftingSourceView.Active = value;
                    NeedsLayoutChildren = true;
                    UpdateNavigation();
                }
            }
        }

        /// <summary>
        /// Gets the screen as one of the three platform subclasses. With transparentBackground, the
        /// child named backgroundImage gets alpha 0.9 so whatever lies behind shows through.
        /// </summary>
        public static CyclingPairedDevicesScreenBase CreateScreen(bool transparentBackground = false)
        {
            var screen = CreateScreen<CyclingPairedDevicesScreenBase, CyclingPairedDevicesScreenDesktop, CyclingPairedDevicesScreenMobile, CyclingPairedDevicesScreenTvOS>();
            if (transparentBackground)
                screen.transform.Find("backgroundImage").GetComponent<UIRawImage>().Alpha = 0.9f;
            return screen;
        }

        protected abstract DeviceSourceViewBase CreateDeviceSourceView();

        /// <summary>
        /// Initialize, SetFirstRide and CheckIfAbleToFirstRide all use Controller and the two
        /// managers, so they are fetched here first.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();
            Controller = AddComponent<PairedDevicesScreenController>();
            deviceSetManager = IoC.Get<DeviceSetManager>();
            userSettingsManager = IoC.Get<IUserSettingsManager>();
        }

        protected override void Start()
        {
            base.Start();
            // Navigation is built here rather than in Initialize. Subclasses create the help
            // button after base.Initialize returns, so building it here lets that button be
            // included.
            UpdateNavigation();
        }

        protected override void Initialize()
        {
            base.Initialize();

            CreateBackgroundImage();

            CloseOnEscape = true;

            titleView = UIRect.Create<DevicesTitleView>(transform, "titleView");
            titleView.SetTitle(I18n.Settings.Get("cyclingDevicesScreenTitle"));
            titleView.CloseButtonAction = Close;
            titleView.CloseButton.ButtonComponent.Select();
            titleView.CloseButton.GetAnalytics().Init("CyclingDevices_ExitScreen", "CyclingPairedDevicesScreen_CloseButton");

            //powerSource
            powerSourceView = CreateDeviceSourceView();
            powerSourceView.name = "powerSourceView";
            powerSourceView.ChangeDeviceAction = Controller.ChangeButtonAction;
            powerSourceView.SetSourceType(DeviceSourceType.CyclingPower);
            Controller.AddView(DeviceSourceType.CyclingPower, powerSourceView);

            orLabel = LabelFactory.Design3.Create(transform, "orLabel", LabelStyles.Uppercase24, Colors.Design3.Text.Default, I18n.Settings.Get("devicesOrLabel"));

            //speedSource
            speedSourceView = CreateDeviceSourceView();
            speedSourceView.name = "speedSourceView";
            speedSourceView.ChangeDeviceAction = Controller.ChangeButtonAction;
            speedSourceView.SetSourceType(DeviceSourceType.CyclingSpeedToPower);
            Controller.AddView(DeviceSourceType.CyclingSpeedToPower, speedSourceView);

            //heartRateSource
            heartRateSourceView = CreateDeviceSourceView();
            heartRateSourceView.name = "heartRateSourceView";
            heartRateSourceView.SetSourceType(DeviceSourceType.HeartRate);
            heartRateSourceView.ChangeDeviceAction = Controller.ChangeButtonAction;
            Controller.AddView(DeviceSourceType.HeartRate, heartRateSourceView);

            //cadenceSource
            cadenceSourceView = CreateDeviceSourceView();
            cadenceSourceView.name = "cadenceSourceView";
            cadenceSourceView.ChangeDeviceAction = Controller.ChangeButtonAction;
            cadenceSourceView.SetSourceType(DeviceSourceType.CyclingCadence);
            Controller.AddView(DeviceSourceType.CyclingCadence, cadenceSourceView);

            //controllableSource
            controllableSourceView = CreateDeviceSourceView();
            controllableSourceView.name = "controllableSourceView";
            controllableSourceView.ChangeDeviceAction = Controller.ChangeButtonAction;
            controllableSourceView.SetSourceType(DeviceSourceType.CyclingControllable);
            Controller.AddView(DeviceSourceType.CyclingControllable, controllableSourceView);

            //shiftingSource
            shiftingSourceView = CreateDeviceSourceView();
            shiftingSourceView.name = "shiftingSourceView";
            shiftingSourceView.ChangeDeviceAction = Controller.ChangeButtonAction;
            shiftingSourceView.SetSourceType(DeviceSourceType.RemoteControl);
            Controller.AddView(DeviceSourceType.RemoteControl, shiftingSourceView);
            // Starts hidden to match virtualShiftingCompatible's default of false. The setter
            // reacts only to a real change, so without this line the panel would stay visible
            // while layout and navigation leave it out.
            shiftingSourceView.Active = false;
            
            //navigation
            navigation = AddComponent<UINavigation>();

            //buttons
            saveAndCloseButton = ButtonFactory.Design3.Create(transform, "saveAndCloseButton", ButtonStyles.Accent.Large, I18n.Settings.Get("saveAndClose"));
            // Close is appended here; SetFirstRide and SetOnSaveAction later replace this action
            // rather than add to it.
            saveAndCloseButton.Action += Close;
            saveAndCloseButton.GetAnalytics().Init("CyclingDevices_LetsStartFirstRide", "CyclingPairedDevicesScreen_SaveAndCloseButton");
        }

        /// <summary>
        /// Turns the save button into a start-ride button only when isFirstRide is true, the remote
        /// ride-tutorial-completed flag is unset and no training is running. In every other case
        /// the screen is left unchanged. The action is assigned rather than appended, so Close is
        /// dropped and StartRide decides whether to close.
        /// </summary>
        public void SetFirstRide(bool isFirstRide)
        {
            var settings = userSettingsManager.GetRemoteSettings();
            if (!isFirstRide || settings.IsFlagTrue("ride-tutorial-completed"))
            {
                return;
            }
            if (Controller.IsTrainingInProgress())
            {
                return;
            }
            firstRide = true;
            saveAndCloseButton.Text = I18n.Settings.Get("letsStartFirstRide");
            saveAndCloseButton.SetPreferredWidth();
            saveAndCloseButton.Action = StartRide;
            CheckIfAbleToFirstRide();
        }
        
        /// <summary>
        /// A null action keeps whatever action is already set. Otherwise the action replaces it,
        /// including a start-ride action set earlier, and Close is appended so the screen still
        /// closes afterwards.
        /// </summary>
        public void SetOnSaveAction(System.Action action)
        {
            if (action == null) return;
            saveAndCloseButton.Action = action;
            saveAndCloseButton.Action += Close;
        }

        protected override void Update()
        {
            base.Update();
            
            // Rechecks at most about every half second, and only in first-ride mode, so the button
            // follows changes in the power source and training state while the screen is open.
            if (firstRide && global::PeldaRia.Utils.Clocks.Clock.SecondsSince(updateValueTimestamp) > 0.5)
            {
                CheckIfAbleToFirstRide();
            }
        }

        private void CheckIfAbleToFirstRide()
        {
            // A null BikeDeviceSet counts as having no power source, so the button stays disabled.
            var isThereAtLeastPowerSource = deviceSetManager.BikeDeviceSet?.PowerSource != null;
            var trainingInProgress = Controller.IsTrainingInProgress();
            saveAndCloseButton.Active = isThereAtLeastPowerSource && !trainingInProgress;
            updateValueTimestamp = global::PeldaRia.Utils.Clocks.Clock.Now;
        }

        /// <summary>
        /// Subclasses call this from their Initialize. Where it is not called, helpButton stays
        /// null and UpdateNavigation leaves it out.
        /// </summary>
        protected void CreateSupportButtons()
        {
            helpButton = ButtonFactory.Design3.Create(transform, "helpButton",
                ButtonStyles.Tertiary.Large, I18n.Settings.Get("helpButton"),
                Resources.Load<Sprite>("Images/Design3/Devices/icon-book-open"),
                action: () => UIUtils.OpenUrl("https://help.example/getting-started"));
            helpButton.GetAnalytics().Init("CyclingDevices_Help", "CyclingPairedDevicesScreen_HelpButton");
        }
        
        /// <summary>
        /// Close runs when it is not a first ride or training is in progress; StartFirstRide is
        /// called only when no training is in progress.
        /// </summary>
        protected void StartRide()
        {
            if (!firstRide || Controller.IsTrainingInProgress())
            {
                Close();
            }
            if (!Controller.IsTrainingInProgress())
            {
                Controller.StartFirstRide();
            }
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            

            // The shifting panel is sized and placed only while it is shown; the other five panels
            // are laid out on every pass.
            powerSourceView.Size = LeftPanelSize;
            speedSourceView.Size = LeftPanelSize;
            heartRateSourceView.Size = RightPanelSize;
            cadenceSourceView.Size = RightPanelSize;
            controllableSourceView.Size = RightPanelSize;

            // The columns meet at the horizontal centre with RightPanelSpacing between them: the
            // left column's right edge sits 8 units left of centre, and the right column's left
            // edge 8 units right of it.
            powerSourceView.Right = Width * 0.5f - RightPanelSpacing * 0.5f;
            powerSourceView.Top = titleView.Height;
            
            orLabel.CenterX = powerSourceView.CenterX;
            // The or label is centred 44 units below the power panel, and the speed panel starts
            // 88 units below it, leaving the label midway in the gap.
            orLabel.CenterY = powerSourceView.Bottom + Inset * 1.1f;

            speedSourceView.Left = powerSourceView.Left;
            speedSourceView.Top = powerSourceView.Bottom + Inset * 2.2f;
            
            heartRateSourceView.Left = Width * 0.5f + RightPanelSpacing * 0.5f;
            heartRateSourceView.Top = titleView.Height;
            
            cadenceSourceView.Left = heartRateSourceView.Left;
            cadenceSourceView.Top = heartRateSourceView.Bottom + RightPanelSpacing;

            controllableSourceView.Left = cadenceSourceView.Left;
            controllableSourceView.Top = cadenceSourceView.Bottom + RightPanelSpacing;

            if (VirtualShiftingCompatible)
            {
                shiftingSourceView.Size = RightPanelSize;
                shiftingSourceView.Left = controllableSourceView.Left;
                shiftingSourceView.Top = controllableSourceView.Bottom + RightPanelSpacing;
            }

            saveAndCloseButton.Right = Width - Inset;
            saveAndCloseButton.Bottom = Height - Inset;
        }

        /// <summary>
        /// Clears and rebuilds the whole graph on each call, so it follows the shifting panel
        /// appearing or disappearing. The help button is added only when the Unity object test on
        /// it is true (it is false for null or destroyed). The shifting button is added only while
        /// VirtualShiftingCompatible is true. The ?? fallbacks route neighbours around whichever
        /// button is missing.
        /// </summary>
        void UpdateNavigation()
        {
            navigation.Clear();

            var closeButton = navigation.Add(titleView.CloseButton.ButtonComponent);
            var helpButton = this.helpButton ? navigation.Add(this.helpButton.ButtonComponent) : null;

            var power = navigation.Add(powerSourceView.ChangeButton.ButtonComponent);
            var speed = navigation.Add(speedSourceView.ChangeButton.ButtonComponent);
            var heartRate = navigation.Add(heartRateSourceView.ChangeButton.ButtonComponent);
            var cadence = navigation.Add(cadenceSourceView.ChangeButton.ButtonComponent);
            var controllable = navigation.Add(controllableSourceView.ChangeButton.ButtonComponent);
            var shifting = VirtualShiftingCompatible ? navigation.Add(shiftingSourceView.ChangeButton.ButtonComponent) : null;

            var save = navigation.Add(saveAndCloseButton.ButtonComponent);

            closeButton
                .Left(heartRate)
                .Right(power)
                .Down(heartRate)
                .Up(save);

            // From speed, right leads to shifting when it is shown, else to controllable; down
            // leads to help when present, else to close.
            speed
                .Left(closeButton)
                .Right(shifting ?? controllable)
                .Down(helpButton ?? closeButton)
                .Up(power);

            power
                .Left(closeButton)
                .Right(heartRate)
                .Down(speed)
                .Up(closeButton);

            heartRate
                .Left(power)
                .Right(closeButton)
                .Down(cadence)
                .Up(closeButton);

            cadence
                .Left(power)
                .Right(closeButton)
                .Down(controllable)
                .Up(heartRate);

            controllable
                .Left(speed)
                .Right(closeButton)
                .Down(shifting ?? save)
                .Up(cadence);

            shifting?
                .Right(save)
                .Left(speed)
                .Down(save)
                .Up(controllable);
            
            save
                .Left(cadence)
                .Right(closeButton)
                .Down(closeButton)
                .Up(shifting ?? controllable);

            helpButton
                ?.Right(save)
                .Left(speed)
                .Down(closeButton)
                .Up(speed);

            navigation.Default = power;
            navigation.UpdateTopology();
        }
    }

}
