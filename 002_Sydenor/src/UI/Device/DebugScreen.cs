/*
 * Builds a debug screen for the connected trainer with three control groups: power in 10 W steps,
 * slope in 1% steps, and virtual gear shifting, plus text areas for device status and BLE
 * priorities. Every button forwards to the DebugScreenController that Awake attaches to the same
 * object, and that controller pushes display text back through the public Set and Show methods.
 * Setters that change a label's size raise NeedsLayoutChildren so LayoutChildren repositions
 * everything. LayoutChildren places the power row just above the vertical middle and the slope row
 * just below it.
 */
using Sydenor.Backend.Device.Shifting.VirtualGearing;
using Sydenor.UI.Common.Factories;
using Sydenor.UI.Common.Navigation;
using Sydenor.UI.Common.Screens;
using PeldaRia.UI;
using UnityEngine.Events;

namespace Sydenor.UI.Device
{
    /// <summary>
    /// Shows status of current device and allows to modify the target power
    /// </summary>
    public class DebugScreen : BaseScreen
    {
        /// <summary>
        /// Height given to the title bar; deviceInfoLabel starts at 120, a little below it.
        /// </summary>
        private const int TitleHeight = 99;

        private DevicesTitleView titleView;

        private UILabel deviceInfoLabel;
        private UIButton powerPlusButton;
        private UIButton powerMinusButton;
        private UILabel targetPowerLabel;
        private UILabel currentPowerLabel;
        
        private UIButton slopePlusButton;
        private UIButton slopeMinusButton;
        private UILabel targetSlopeLabel;

        private UIButton gearPlusButton;
        private UIButton gearMinusButton;
        private UILabel targetGearLabel;
        
        private UILabel prioritiesLabel;
        
        private UINavigation navigation;

        /// <summary>
        /// Created in Awake, so the button lambdas below can rely on it being set before any click.
        /// </summary>
        public DebugScreenController Controller { get; private set; }
        
        protected override void Awake()
        {
            base.Awake();
            // The controller lives on the same GameObject; its Start finds this screen with
            // GetComponent, so both components must stay together.
            Controller = this.AddComponent<DebugScreenController>();
        }

        protected override void Initialize()
        {
            base.Initialize();
            CreateBackgroundImage();

            // Escape closes the screen, as does the title bar's close button wired below.
            CloseOnEscape = true;
            
            titleView = UIRect.Create<DevicesTitleView>(transform, nameof(titleView));
            titleView.SetTitle("Device Debug");
            titleView.CloseButtonAction = Close;
            titleView.Height = TitleHeight;

            // Only the font size is set here; the label's size comes from TrimSize in
            // SetDeviceInfo and from the height set in LayoutChildren.
            deviceInfoLabel = LabelFactory.Create(transform, fontSize: 16);
            deviceInfoLabel.name = nameof(deviceInfoLabel);
            deviceInfoLabel.Alignment = UnityEngine.TextAnchor.MiddleLeft;
            
            powerMinusButton = ButtonFactory.CreateGreen(transform, "-10 W");
            powerMinusButton.name = nameof(powerMinusButton);
            powerMinusButton.Size = new(200, 100);
            powerMinusButton.Label.FontSize = 36;
            // Each click changes the controller's target by 10 W and switches it into power mode;
            // the label updates on the controller's next Update.
            powerMinusButton.OnClick.AddListener(() => Controller.AddPower(-10));
            
            powerPlusButton = ButtonFactory.CreateOrange(transform, "+10 W");
            powerPlusButton.name = nameof(powerPlusButton);
            powerPlusButton.Size = new(200, 100);
            powerPlusButton.Label.FontSize = 36;
            powerPlusButton.OnClick.AddListener(() => Controller.AddPower(10));
            
            currentPowerLabel = LabelFactory.Create(transform, fontSize: 36);
            currentPowerLabel.name = nameof(currentPowerLabel);
            currentPowerLabel.Alignment = UnityEngine.TextAnchor.MiddleCenter;
            currentPowerLabel.Size = new(150, 50);

            targetPowerLabel = LabelFactory.Create(transform, fontSize: 36);
            targetPowerLabel.name = nameof(targetPowerLabel);
            targetPowerLabel.Alignment = UnityEngine.TextAnchor.MiddleCenter;
            targetPowerLabel.Size = new(150, 50);
            
            // slope controls
            slopeMinusButton = ButtonFactory.CreateGreen(transform, "-1%");
            slopeMinusButton.name = nameof(slopeMinusButton);
            slopeMinusButton.Size = new(200, 100);
            slopeMinusButton.Label.FontSize = 36;
            // Slope is kept as a fraction, so 0.01 is one percent; a click also switches the
            // controller into slope mode.
            slopeMinusButton.OnClick.AddListener(() => Controller.AddSlope(-0.01));
            
            slopePlusButton = ButtonFactory.CreateOrange(transform, "+1%");
            slopePlusButton.name = nameof(slopePlusButton);
            slopePlusButton.Size = new(200, 100);
            slopePlusButton.Label.FontSize = 36;
            slopePlusButton.OnClick.AddListener(() => Controller.AddSlope(0.01));
            
            targetSlopeLabel = LabelFactory.Create(transform, fontSize: 36);
            targetSlopeLabel.name = nameof(targetSlopeLabel);
            targetSlopeLabel.Alignment = UnityEngine.TextAnchor.MiddleCenter;
            targetSlopeLabel.Size = new(100, 100);

            // gearing controls
            gearMinusButton = ButtonFactory.CreateOrange(transform, "-");
            gearMinusButton.name = nameof(gearMinusButton);
            gearMinusButton.Size = new(100, 100);
            gearMinusButton.Label.FontSize = 36;
            // The minus button calls DecreaseGearRation, which the controller maps to ShiftUp; the
            // plus button below calls IncreaseGearRation, which maps to ShiftDown.
            gearMinusButton.OnClick.AddListener(() => Controller.DecreaseGearRation());
            
            gearPlusButton = ButtonFactory.CreateGreen(transform, "+");
            gearPlusButton.name = nameof(gearPlusButton);
            gearPlusButton.Size = new(100, 100);
            gearPlusButton.Label.FontSize = 36;
            gearPlusButton.OnClick.AddListener(() => Controller.IncreaseGearRation());
            
            // Default font size, unlike the other labels; the 600-wide box leaves room for the
            // "Gear index … ratio …" text.
            targetGearLabel = LabelFactory.Create(transform);
            targetGearLabel.name = nameof(targetGearLabel);
            targetGearLabel.Alignment = UnityEngine.TextAnchor.MiddleCenter;
            targetGearLabel.Size = new(600, 100);
            
            // Sits at the bottom of the screen; SetPriorities sizes it to its text.
            prioritiesLabel = LabelFactory.Create(transform);
            prioritiesLabel.name = nameof(prioritiesLabel);
            prioritiesLabel.Alignment = UnityEngine.TextAnchor.MiddleLeft;
            
            // Runs last because the navigation graph refers to buttons created above.
            InitializeNavigation();
        }

        /// <summary>
        /// Positions are chained: each control takes its place from one placed before it, so the
        /// order of these assignments matters.
        /// </summary>
        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            
            titleView.Width = Width;
            
            deviceInfoLabel.CenterX = Width * 0.5f;
            deviceInfoLabel.Top = 120;
            // Fills the space between its top at 120 and the power row. For example, with Height
            // 1080 and a 50-high power label: 540 − 50 − 50 − 120 = 320.
            deviceInfoLabel.Height = Height * 0.5f - 50 - targetPowerLabel.Height - 120;
            
            // The target and current power labels meet at the horizontal centre, with their bottom
            // 50 above the vertical middle.
            targetPowerLabel.Right = Width * 0.5f;
            targetPowerLabel.Bottom = Height * 0.5f - 50;
            
            currentPowerLabel.Left = targetPowerLabel.Right;
            currentPowerLabel.CenterY = targetPowerLabel.CenterY;

            // The power buttons sit outside the two labels, minus on the left and plus on the
            // right.
            powerMinusButton.Right = targetPowerLabel.Left;
            powerMinusButton.CenterY = targetPowerLabel.CenterY;
            
            powerPlusButton.Left = currentPowerLabel.Right;
            powerPlusButton.CenterY = currentPowerLabel.CenterY;

            targetSlopeLabel.CenterX = Width * 0.5f;
            targetSlopeLabel.Top = Height * 0.5f + 50;

            // The slope buttons line up with the power buttons above them, so both rows share the
            // same left and right edges.
            slopeMinusButton.Right = powerMinusButton.Right;
            slopeMinusButton.CenterY = targetSlopeLabel.CenterY;
            
            slopePlusButton.Left = powerPlusButton.Left;
            slopePlusButton.CenterY = targetSlopeLabel.CenterY;

            // The gear buttons form a column 50 to the right of the plus buttons: plus on the
            // power row, minus on the slope row.
            gearPlusButton.Left = powerPlusButton.Right + 50;
            gearPlusButton.CenterY = powerPlusButton.CenterY;
            
            gearMinusButton.Left = slopePlusButton.Right + 50;
            gearMinusButton.CenterY = slopePlusButton.CenterY;
            
            targetGearLabel.CenterX = gearMinusButton.CenterX;
            // Centres the gear label vertically in the gap between the gear plus button's bottom
            // and the gear minus button's top.
            targetGearLabel.CenterY = gearPlusButton.Bottom + (gearMinusButton.Top - gearPlusButton.Bottom) * 0.5f;

            prioritiesLabel.CenterX = Width * 0.5f;
            prioritiesLabel.Bottom = Height - 20;
        }

        /// <summary>
        /// Resizes the label to its text, then asks for a new layout, which recentres it and sets
        /// its height again.
        /// </summary>
        public void SetDeviceInfo(string info)
        {
            deviceInfoLabel.Text = info;
            deviceInfoLabel.TrimSize();
            NeedsLayoutChildren = true;
        }

        public void SetCurrentPower(string power)
        {
            currentPowerLabel.Text = power;
        }

        public void SetTargetPower(string power)
        {
            targetPowerLabel.Text = power;
        }

        public void SetTargetSlope(string power)
        {
            targetSlopeLabel.Text = power;
        }

        /// <summary>
        /// Shows the raw ratio value with no rounding.
        /// </summary>
        public void SetTargetGear(int index, double ratio)
        {
            targetGearLabel.Text = $"Gear index: {index} - ratio: {ratio}";
        }

        /// <summary>
        /// Hides the whole gear group at once; the controller calls this on every Update depending
        /// on whether gearing is available.
        /// </summary>
        public void ShowVirtualGears(bool show)
        {
            gearMinusButton.Hidden = !show;
            gearPlusButton.Hidden = !show;
            targetGearLabel.Hidden = !show;
        }
        
        /// <summary>
        /// Multi-line text anchored 20 above the bottom edge; asks for a new layout because its
        /// size changes.
        /// </summary>
        public void SetPriorities(string priorities)
        {
            prioritiesLabel.Text = priorities;
            prioritiesLabel.TrimSize();
            NeedsLayoutChildren = true;
        }

        /// <summary>
        /// Builds a directional focus graph for the title close button and the four power and slope
        /// buttons; the gear buttons are not part of it.
        /// </summary>
        private void InitializeNavigation()
        {
            navigation = this.AddComponent<UINavigation>();

            // When the navigation component is disabled, no nodes are added and no default is set.
            if (!navigation.enabled)
            {
                return;
            }

            Node topNode = navigation.Add(titleView.CloseButton.ButtonComponent);
            Node powerMinusNode = navigation.Add(powerMinusButton.ButtonComponent);
            Node powerPlusNode = navigation.Add(powerPlusButton.ButtonComponent);
            Node slopeMinusNode = navigation.Add(slopeMinusButton.ButtonComponent);
            Node slopePlusNode = navigation.Add(slopePlusButton.ButtonComponent);

            // create topology
            topNode
                .Down(powerPlusNode);

            // Up from either power button goes to the close button, Down goes to the slope button
            // in the same column, and Left and Right move within the row.
            powerMinusNode
                .Down(slopeMinusNode)
                .Up(topNode)
                .Right(powerPlusNode);

            powerPlusNode
                .Down(slopePlusNode)
                .Up(topNode)
                .Left(powerMinusNode);

            slopeMinusNode
                .Up(powerMinusNode)
                .Right(slopePlusNode);

            slopePlusNode
                .Up(powerPlusNode)
                .Left(slopeMinusNode);

            // Focus starts on the close button; UpdateTopology is called after all links are
            // declared.
            navigation.Default = topNode;
            navigation.UpdateTopology();
        }
    }
}
