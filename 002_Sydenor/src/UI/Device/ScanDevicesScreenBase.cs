/*
 * Builds the device-scanning screen: a title bar, a list of scanned devices on the left, a
 * selected-device panel on the right, a connecting overlay and a continue button. CreateScreen
 * asks UIScreen for one of the desktop, mobile or tvOS subclasses and passes the source type to
 * the screen's controller. Awake attaches a ScanDevicesScreenController, and Initialize wires the
 * list and panel controllers and the panel's button actions into it. List changes, device changes,
 * connecting-state changes and changes in the list's child count all lead to UpdateNavigation,
 * which rebuilds the directional focus graph from whichever buttons are currently active.
 */
using System.Collections;
using System.Collections.Generic;
using Sydenor.Backend.Device;
using Sydenor.Backend.Translation;
using Sydenor.UI.Common;
using Sydenor.UI.Common.Buttons;
using Sydenor.UI.Common.Consts;
using Sydenor.UI.Common.Factories;
using Sydenor.UI.Common.Navigation;
using Sydenor.UI.Common.Screens;
using Sydenor.UI.Common.ScreenSystem;
using Sydenor.UI.Common.Styles;
using Sydenor.UI.Device.PlatformSpecific;
using Sydenor.UI.Sys.RemoteAnalytics;
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Device
{
    public abstract class ScanDevicesScreenBase : BaseScreen, IScaling<DashboardScaling>
    {
        /// <summary>
        /// Shared by PanelSize and the continue button's position, so changing one inset moves both
        /// the panels and the button.
        /// </summary>
        protected const int BottomInset = 40;
        protected const int SideInset = 40;

        protected UIWaitingIndicatorView connectingIndicator;

        protected DevicesTitleView TitleView;
        protected SelectedDeviceViewBase SelectedDeviceView;
        protected ScanListView ScannedDevicesListView;
        protected SimpleButton continueButton;
        protected SimpleButton helpButton;

        private UINavigation navigation;
        /// <summary>
        /// Both panels get this size: 680 wide, and as tall as the space below the title minus the
        /// bottom inset and a further 106; e.g. Height 1030 with a 100-high title gives 1030 - 100
        /// - 40 - 106 = 784.
        /// </summary>
        protected Vector2 PanelSize => new Vector2(680, Height - TitleView.Height - BottomInset - 106);
        
        public ScanDevicesScreenController Controller { get; private set; }
        Vector2Int? IScaling.MinimumReferenceResolution => new Vector2Int(1400, 1030);

        /// <summary>
        /// Subclasses supply the right-hand panel; Initialize calls this after the list view exists
        /// and immediately uses the result's Controller and its action properties.
        /// </summary>
        public abstract SelectedDeviceViewBase CreateSelectedDeviceView();

        public static ScanDevicesScreenBase CreateScreen(DeviceSourceType type)
        {
            var screen = UIScreen.CreateScreen<
                ScanDevicesScreenBase,        // base
                ScanDevicesScreenDesktop,     // desktop
                ScanDevicesScreenMobile,       // mobile
                ScanDevicesScreenTvOS>();      // tvos

            // Relies on Controller, and the list and panel controllers it forwards the type to,
            // already being set when UIScreen.CreateScreen returns.
            screen.Controller.SetSourceType(type);
            return screen;
        }

        protected override void Awake()
        {
            base.Awake();

            // controller must exist all the time, it collects list of scanned devices and starts/stops scanning
            Controller = AddComponent<ScanDevicesScreenController>();
        }

        protected override void Start()
        {
            base.Start();
            UpdateNavigation();
        }

        protected override void Initialize()
        {
            base.Initialize();
            CreateBackgroundImage();

            // Escape navigation
            CloseOnEscape = true;

            TitleView = Create<DevicesTitleView>(transform, "TitleView");
            TitleView.SetTitle(I18n.Settings.Get("connectSensor"));
            TitleView.CloseButtonAction = Close;

            TitleView.CloseButton.GetAnalytics().Init("ScanDevices_ExitScreen", "ScanDevicesScreen_CloseButton");

            ScannedDevicesListView = Create<ScanListView>(transform, "ScannedDevicesListView");
            ScannedDevicesListView.MaskChildren = true;
            ScannedDevicesListView.BackgroundColor = Colors.Design3.Background.Canvas;

            // The screen controller dereferences ScanListViewController and
            // SelectedDeviceViewController in its Start and Update, so both must be assigned here
            // before those run.
            Controller.ScanListViewController = ScannedDevicesListView.Controller;
            
            SelectedDeviceView = CreateSelectedDeviceView();
            SelectedDeviceView.name = "SelectedDeviceView";
            SelectedDeviceView.DisconnectButtonAction = Controller.TryDisconnectDevice;

            Controller.SelectedDeviceViewController = SelectedDeviceView.Controller;
            // Each of these navigation targets on the controller also stops an active scan after
            // opening its screen.
            SelectedDeviceView.Controller.ShowCalibrationScreenAction = Controller.NavigateToCalibrationScreen;
            SelectedDeviceView.Controller.ShowTrainerSelectionScreenAction = Controller.NavigateToTrainerSelectionScreen;
            SelectedDeviceView.Controller.ShowDebugScreenAction = Controller.NavigateToDebugScreen;

            // Overlay shown while a device connection is pending; while it is Active,
            // UpdateNavigation registers only its cancel button.
            connectingIndicator = Create<UIWaitingIndicatorView>(transform);
            connectingIndicator.BackgroundColor = Colors.Design3.Background.Canvas;
            connectingIndicator.SpinnerColor = Colors.Design3.Background.Subtle;
            connectingIndicator.SetTarget(this);

            // Continue closes the screen just like the title close button; the controller toggles
            // its visibility every frame through ShowContinueButton.
            continueButton = ButtonFactory.Design3.Create(transform, "continueButton", ButtonStyles.Accent.Large, I18n.General.Get("continueButton"),null,true, Close);
            continueButton.GetAnalytics().Init("ScanDevices_Continue", "ScanDevicesScreen_ContinueButton");

            // Updates after scrollable content change
            ScannedDevicesListView.OnValueChanged.AddListener(_ =>
            {
                UpdateNavigation();
            });
            // Deferred one frame through UpdateNavigationInNextFrame so that the panel's button
            // visibility has caught up with the device change before the graph is rebuilt.
            SelectedDeviceView.Controller.DeviceChangedAction = () => StartCoroutine(UpdateNavigationInNextFrame());
            SelectedDeviceView.DisplayAllButtonVisibilityChanged = UpdateNavigation;

            // UpdateNavigation dereferences this component, so it is null until Initialize reaches
            // this line.
            navigation = AddComponent<UINavigation>();
        }

        /// <summary>
        /// Places the list's right edge 10 left of centre and the panel's left edge 10 right of
        /// centre; e.g. Width 1400 puts the 680-wide list at 10..690 and the panel at 710..1390,
        /// leaving a 20-wide gap.
        /// </summary>
        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            TitleView.Width = Width;
            ScannedDevicesListView.Size = PanelSize;
            SelectedDeviceView.Size = PanelSize;
            ScannedDevicesListView.Right = Width / 2 - 10;
            ScannedDevicesListView.Top = TitleView.Height ;
            SelectedDeviceView.Left = Width / 2 + 10;
            SelectedDeviceView.Top = TitleView.Height ;

            continueButton.Right = Width - SideInset;
            continueButton.Bottom = Height - BottomInset;
        }

        /// <summary>
        /// Last seen child count of the list content; it starts at 0, so the first frame with any
        /// rows triggers a rebuild.
        /// </summary>
        private int itemCount;
        /// <summary>
        /// Polls the list content's child count every frame and rebuilds navigation only when the
        /// count differs, so added or removed rows get focus links.
        /// </summary>
        protected override void Update()
        {
            base.Update();

            // Update navigation when number of scanned devices changes
            if (itemCount != ScannedDevicesListView.Content.transform.childCount)
            {
                UpdateNavigation();
                itemCount = ScannedDevicesListView.Content.transform.childCount;
            }
        } 

        /// <summary>
        /// Clears and rebuilds the whole focus graph on every call. Each optional button gets a
        /// node only if it is active in the hierarchy, and is null otherwise. The ?? chains then
        /// link each node to the nearest present neighbour in each direction.
        /// </summary>
        public void UpdateNavigation()
        {
            // While the navigation component is disabled, the previous graph is left untouched.
            if (!navigation.enabled)
            {
                return;
            }

            navigation.Clear();

            // Select default first
            if (connectingIndicator.Active)
            {
                // With only the cancel node registered, directional input cannot leave the
                // connecting overlay.
                navigation.Default = navigation.Add(connectingIndicator.CancelButton.ButtonComponent);
                navigation.UpdateTopology();
                return;
            }

            var displayAllNode = SelectedDeviceView.DisplayAllButton.ActiveInHierarchy ? navigation.Add(SelectedDeviceView.DisplayAllButton.ButtonComponent) : null;
            var titleCloseNode = navigation.Add(TitleView.CloseButton.ButtonComponent);
            var calibrationNode = SelectedDeviceView.CalibrationButton.ActiveInHierarchy ? navigation.Add(SelectedDeviceView.CalibrationButton.ButtonComponent) : null;
            var trainerNode = SelectedDeviceView.ChangeTrainerButton.ActiveInHierarchy ? navigation.Add(SelectedDeviceView.ChangeTrainerButton.ButtonComponent) : null;
            var disconnectNode = SelectedDeviceView.DisconnectButton.ActiveInHierarchy ? navigation.Add(SelectedDeviceView.DisconnectButton.ButtonComponent) : null;
            var debugNode = SelectedDeviceView.DebugButton.ActiveInHierarchy ? navigation.Add(SelectedDeviceView.DebugButton.ButtonComponent) : null;
            // helpButton stays null until CreateSupportButtons runs, so it is tested for presence
            // before ActiveInHierarchy is read.
            var helpNode = helpButton && helpButton.ActiveInHierarchy ? navigation.Add(helpButton.ButtonComponent) : null;
            var continueNode = continueButton.ActiveInHierarchy ? navigation.Add(continueButton.ButtonComponent) : null;
            // Besides the row nodes, the list returns its top-left and top-right nodes, which
            // serve as entry points into the list for the links below.
            var (listNodes, topLeftListNode, topRightListNode) = NavigationNodesFactory.GetListNodes(navigation, ScannedDevicesListView);

            // pick valid elements, ignore missing/disabled buttons
            var firstButton = trainerNode ?? calibrationNode ?? debugNode ?? disconnectNode ?? displayAllNode ?? titleCloseNode;
            var upperRightNode = displayAllNode ?? firstButton ?? topLeftListNode;
            // The target below the close button; e.g. with only continue and close present and an
            // empty list, it resolves to continueNode.
            var lowerRightNode = displayAllNode ?? trainerNode ?? calibrationNode ?? disconnectNode ?? debugNode ?? continueNode ?? topLeftListNode;

            // With no panel buttons, no continue button and no top-left list node, Left, Right and
            // Up all resolve back to the close button itself and Down is null.
            titleCloseNode
                .Left(upperRightNode)
                .Right(topLeftListNode ?? firstButton)
                .Down(lowerRightNode)
                .Up(displayAllNode ?? continueNode ?? disconnectNode ?? debugNode ?? titleCloseNode);

            // The panel buttons below all link Left into the list and Right back to the close
            // button, and their vertical links step to the next present button above or below; ?.
            // skips buttons that are absent.
            calibrationNode?
                .Left(topLeftListNode)
                .Right(titleCloseNode)
                .Down(trainerNode ?? disconnectNode)
                .Up(titleCloseNode);

            trainerNode?
                .Left(topLeftListNode)
                .Right(titleCloseNode)
                .Down(disconnectNode)
                .Up(calibrationNode ?? titleCloseNode);

            disconnectNode?
                .Left(debugNode ?? topLeftListNode)
                .Right(titleCloseNode)
                .Down(continueNode ?? titleCloseNode)
                .Up(trainerNode ?? calibrationNode ?? titleCloseNode);

            displayAllNode?
                .Left(topLeftListNode)
                .Right(titleCloseNode)
                .Up(titleCloseNode);
                
            debugNode?
                .Left(topLeftListNode)
                .Right(disconnectNode)
                .Down(continueNode)
                .Up(titleCloseNode);

            // The help node links Up into the list's top-right corner when that corner exists, and
            // otherwise back to the close button.
            helpNode?
                .Left(topLeftListNode)
                .Right(displayAllNode ?? continueNode ?? disconnectNode)
                .Down(titleCloseNode)
                .Up(topRightListNode ?? titleCloseNode);

            continueNode?
                .Left(disconnectNode)
                .Right(titleCloseNode)
                .Down(titleCloseNode)
                .Up(disconnectNode);

            // Gives the list rows their outward links: the close button, the first panel button
            // (or close when there is none) and the help node, which may be null.
            NavigationNodesFactory.CreateListNavigation(listNodes, titleCloseNode, firstButton ?? titleCloseNode, helpNode);

            // Focus starts on the close button whenever the screen is not connecting.
            navigation.Default = titleCloseNode;
            navigation.UpdateTopology();
        }

        /// <summary>
        /// While a connection is pending, Escape cancels the connection and leaves the screen open;
        /// otherwise it falls through to the base Escape handling enabled by CloseOnEscape.
        /// </summary>
        public override void OnEscape()
        {
            if (connectingIndicator.Active)
            {
                Controller.CancelConnectingToDevice();
                return;
            }
            base.OnEscape();
        }

        /// <summary>
        /// Showing the overlay moves it last among its siblings so it draws above the other
        /// children, hands it the cancel callback and focuses its cancel button. Both branches then
        /// rebuild navigation so that the graph matches the overlay state.
        /// </summary>
        public virtual void ShowConnectingProgress(bool connecting)
        {
            if (connecting)
            {
                connectingIndicator.SetAsLastSibling();
                connectingIndicator.Show(Controller.CancelConnectingToDevice);
                connectingIndicator.SetLabel(I18n.Settings.Get("devicesConnecting"));
                connectingIndicator.CancelButton.ButtonComponent.Select();
            }
            else
            {
                connectingIndicator.Hide();
            }

            UpdateNavigation();
        }

        public void ShowContinueButton(bool active)
        {
            continueButton.Active = active;
        }

        /// <summary>
        /// Until this runs, helpButton is null and UpdateNavigation leaves the help node out.
        /// </summary>
        protected void CreateSupportButtons()
        {
            helpButton = ButtonFactory.Design3.Create(transform
                , "helpButton"
                , ButtonStyles.Tertiary.Large
                , I18n.Settings.Get("helpButton")
                , Resources.Load<Sprite>("Images/Design3/Devices/icon-book-open")
                , true
                , () =>
                {
                    UIUtils.OpenUrl("https://bit.ly/KBGetStarted");
                }
                , null);

            helpButton.GetAnalytics().Init("ScanDevices_Help", "ScanDevicesScreen_HelpButton");
        }

        // force running UpdateNavigation in next frame to let processing UI changes ( disconnecting actual device )
        private IEnumerator UpdateNavigationInNextFrame()
        {
            yield return null;
            UpdateNavigation();
        }
    }
}
