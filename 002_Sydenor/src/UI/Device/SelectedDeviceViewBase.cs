/*
 * Shows the details of one selected device, built on BaseDeviceView: name, type, connection and
 * battery status, a row of live values, optional crank-length, calibration and trainer rows, a
 * disconnect button and a hardware-info panel. Initialize creates every child widget once,
 * LayoutChildren positions them top to bottom with a running y cursor, and ShowEmpty switches
 * between the device details and a placeholder with a filter hint and a display-all button. Button
 * clicks go to the SelectedDeviceViewController added in Awake, so Awake has to run before
 * Initialize. Outside callers push data through the Set methods, which forward it to valuesView or
 * InfoView.
 */
using static Sydenor.UI.Device.DeviceValuesView;
using System;
using Sydenor.Backend.Device;
using PeldaRia.UI;
using Sydenor.UI.Common.Buttons;
using Sydenor.UI.Common.Factories;
using Sydenor.UI.Common.Styles;
using UnityEngine;
using Sydenor.Backend.Translation;
using Sydenor.UI.Common.Consts;
using Sydenor.Backend.Settings;
using Sydenor.UI.Common;
using Sydenor.UI.Device.Extensions;

namespace Sydenor.UI.Device
{
    public class SelectedDeviceViewBase : BaseDeviceView
    {
        protected UIImageLabel batteryValueLabel;
        protected UILabel batteryLabel;
        protected DeviceValuesView valuesView;
        public SimpleButton DisconnectButton;
        UILabel crankLabel;
        UIInputField crankInputField;
        UIButton crankButton;
        UIWaitingIndicatorView crankIndicator;
        UILabel calibrationLabel;
        public UIButton CalibrationButton;
        public SimpleButton ChangeTrainerButton;
        UILabel emptyLabel;
        UILabel filterLabel;
        /// <summary>
        /// Set only by OnDisplayAllClick and never cleared here, so once the user asks to display
        /// all, the filter hint and display-all button stay hidden on every later ShowEmpty(true).
        /// </summary>
        bool displayAllClicked = false;
        public SimpleButton DisplayAllButton;
        /// <summary>
        /// Cached empty state that lets ShowEmpty skip repeat calls; because it starts false, a
        /// first ShowEmpty(false) changes nothing.
        /// </summary>
        private bool showEmpty = false;
        private bool showCrank = false;
        public virtual bool ShowCrank
        {
            get => showCrank;
            set
            {
            }
        }
        private bool showCalibration = false;
        public virtual bool ShowCalibration
        {
            get => showCalibration;
            set
            {
            }
        }
        /// <summary>
        /// Spacing in pixels used by LayoutChildren; the first three are virtual so subclasses can
        /// change the vertical rhythm, while SideMargin is fixed.
        /// </summary>
        protected virtual int TopMargin => 32;
        protected virtual int VerticalSpace => 32;
        protected virtual int BottomMargin => 24;
        protected int SideMargin => 32;

        /// <summary>
        /// Hardware-info panel filled by the SetManufacturer…SetLocation pass-throughs;
        /// LayoutChildren positions it only while it is still parented to this view.
        /// </summary>
        protected HWInfoView InfoView;

        public UIButton DebugButton;
        UILabel debugSupportsGearingLabel;
        bool showDebugSupportsGearing = false;
        public virtual bool ShowDebugSupportsGearing
        {
            get => showDebugSupportsGearing;
            set
            {
                // Requests a relayout only on a real change, so repeated sets with the same value
                // cost nothing.
                if (value == showDebugSupportsGearing) return;
                showDebugSupportsGearing = value;
                NeedsLayoutChildren = true;
            }
        }
        bool showDebugButton = false;
        /// <summary>
        /// Config gate for debug UI; when false, ShowEmpty and ShowDebugButton keep the debug
        /// button hidden whatever the other flags say.
        /// </summary>
        static bool Debug { get => AppConfig.DebugAnyDeviceAdapter; }

        public Action DisconnectButtonAction { get; set; }
        public SelectedDeviceViewController Controller { get; set; }
        public Action DisplayAllButtonVisibilityChanged { get; set; }
        /// <summary>
        /// Starts true to match DisplayAllButton.Hidden = true in Initialize, so the first Update
        /// does not raise a change event.
        /// </summary>
        private bool displayAllButtonHidden = true;

        protected override void Awake()
        {
            base.Awake();
            Controller = gameObject.AddComponent<SelectedDeviceViewController>();
        }

        /// <summary>
        /// Polls the display-all button every frame and raises DisplayAllButtonVisibilityChanged
        /// only when its Hidden flag flips, whichever code path flipped it.
        /// </summary>
        protected override void Update()
        {
            base.Update();
            if (DisplayAllButton.Hidden != displayAllButtonHidden)
            {
                displayAllButtonHidden = DisplayAllButton.Hidden;
                DisplayAllButtonVisibilityChanged?.Invoke();
            }
        }


        protected override void Initialize()
        {
            base.Initialize();
            BackgroundColor = global::Sydenor.UI.Common.Consts.Colors.Design3.Background.Subtle;
            global::Sydenor.UI.Common.Factories.LabelFactory.Design3.Style(this.nameLabel, global::Sydenor.UI.Common.Styles.LabelStyles.Text32ExtraBold, global::Sydenor.UI.Common.Consts.Colors.Design3.Text.Default);
            global::Sydenor.UI.Common.Factories.LabelFactory.Design3.Style(this.typeLabel, global::Sydenor.UI.Common.Styles.LabelStyles.Text24Bold, global::Sydenor.UI.Common.Consts.Colors.Design3.Text.Muted);

            // Stays hidden until SetBattery receives a non-null value; its Hidden flag also
            // decides which status-row layout LayoutChildren uses.
            this.batteryLabel = global::Sydenor.UI.Common.Factories.LabelFactory.Design3.Create(this.transform, "batteryLabel", global::Sydenor.UI.Common.Styles.LabelStyles.Text20Bold, global::Sydenor.UI.Common.Consts.Colors.Design3.Text.Muted, global::Sydenor.Backend.Translation.I18n.Settings.Get("deviceDetailBatteryLabel"));
            this.batteryLabel.Hidden = true;

            batteryValueLabel = ImageLabelFactory.Create(transform, 16, FontTypeFace.Proportional);
            // Sized like the signal icon so the two sit as matching badges on the same status row.
            batteryValueLabel.Size = signalIcon.Size;
            batteryValueLabel.name = "batteryValueLabel";
            batteryValueLabel.BackgroundColor = Colors.Black;
            batteryValueLabel.SetCornerRadius(float.MaxValue);
            batteryValueLabel.Label.Color = Colors.White;
            batteryValueLabel.Label.Size = new Vector2(BottomMargin, BottomMargin);
            batteryValueLabel.Label.Alignment = TextAnchor.MiddleCenter;
            batteryValueLabel.Hidden = true;

            valuesView = UIRect.Create<DeviceValuesView>(transform, "valuesView");

            crankLabel = LabelFactory.Create(transform, 16, FontTypeFace.Proportional);
            crankLabel.name = "crankLabel";
            crankLabel.Size = new Vector2(150, 50);
            crankLabel.Color = Colors.Black;
            crankLabel.Alignment = TextAnchor.MiddleLeft;
            crankLabel.Text = I18n.Settings.Get("deviceCrankLengthLabel");
            crankInputField = InputFieldFactory.Create(transform, InputFieldSize.Plain, TextAnchor.MiddleCenter);
            crankInputField.name = "crankInputField";
            crankButton = ButtonFactory.CreateBlack25(transform, I18n.Settings.Get("deviceCrankConfirmButton"));
            crankButton.name = "crankButton";
            // The lambda reads the input text at click time and passes the raw string on, so any
            // parsing or validation is left to the controller.
            crankButton.OnClick.AddListener(() => Controller.SetCrankLength(crankInputField.Text));
            // A single indicator shared by the crank input field and the crank button;
            // SetRequestCrankRunning and SetSetCrankRunning retarget it before showing or hiding.
            crankIndicator = UIRect.Create<UIWaitingIndicatorView>(this.transform);

            // Applies the starting visibility, so the crank widgets begin inactive while ShowCrank
            // is false.
            ShowCrankLengthViews(ShowCrank);

            calibrationLabel = LabelFactory.Create(transform, 16, FontTypeFace.Proportional);
            calibrationLabel.name = "calibrationLabel";
            calibrationLabel.Size = new Vector2(225, 50);
            calibrationLabel.Alignment = TextAnchor.MiddleLeft;
            calibrationLabel.Color = Colors.Black;
            calibrationLabel.Text = I18n.Settings.Get("deviceCalibrationLabel");

            CalibrationButton = ButtonFactory.CreateBlack25(transform, I18n.Settings.Get("deviceCalibrationButton"));
            CalibrationButton.name = "CalibrationButton";
            CalibrationButton.OnClick.AddListener(() => Controller.NavigateToCalibrationScreen());

            ShowCalibrationViews(ShowCalibration);

            // The handler is passed as a method group on Controller, which binds the current
            // Controller instance here; it must already be set.
            ChangeTrainerButton = ButtonFactory.Design3.Create(transform, "ChangeTrainerButton", ButtonStyles.Secondary.Large, I18n.Settings.Get("changeTrainer"), null, true, this.Controller.NavigateToTrainerSelectionScreen);

            ShowClassicTrainerViews(ShowTrainer);

            debugSupportsGearingLabel = LabelFactory.Create(transform, 16, FontTypeFace.Proportional);
            debugSupportsGearingLabel.name = "debugSupportsGearingLabel";
            debugSupportsGearingLabel.Alignment = TextAnchor.MiddleLeft;
            debugSupportsGearingLabel.Color = Colors.Black;

            DisconnectButton = ButtonFactory.Design3.Create(transform, "DisconnectButton", ButtonStyles.Secondary.Large, I18n.Settings.Get("deviceDetailDisconnectButton"), null, true, this.OnDisconnectButtonClicked);
            this.emptyLabel = Sydenor.UI.Common.Factories.LabelFactory.Design3.Create(this.transform, "emptyLabel", Sydenor.UI.Common.Styles.LabelStyles.Text24Bold, Sydenor.UI.Common.Consts.Colors.Design3.Text.Default, Sydenor.Backend.Translation.I18n.Settings.Get("deviceDetailNotSelectedLabel"));
            this.emptyLabel.Alignment = TextAnchor.MiddleCenter;
            this.emptyLabel.Hidden = true;

            this.filterLabel = Sydenor.UI.Common.Factories.LabelFactory.Design3.Create(this.transform, "filterLabel", Sydenor.UI.Common.Styles.LabelStyles.Text24, Sydenor.UI.Common.Consts.Colors.Design3.Text.Muted);
            this.filterLabel.Alignment = TextAnchor.MiddleCenter;
            this.filterLabel.Hidden = true;

            this.DisplayAllButton = Sydenor.UI.Common.Factories.ButtonFactory.Design3.Create(this.transform, "DisplayAllButton", Sydenor.UI.Common.Styles.ButtonStyles.Secondary.Large, Sydenor.Backend.Translation.I18n.Settings.Get("deviceScanDisplayAll"), null, true, this.OnDisplayAllClick);
            this.DisplayAllButton.Hidden = true;

            // Hidden until ShowDebugButton enables it while the Debug gate is on and the view is
            // not empty.
            this.DebugButton = Sydenor.UI.Common.Factories.ButtonFactory.CreateBlack(this.transform, "Test trainer");
            this.DebugButton.name = "DebugButton";
            this.DebugButton.Hidden = true;
            this.DebugButton.OnClick.AddListener(Controller.NavigateToDebugScreen);

            InfoView = UIRect.Create<HWInfoView>(transform, "HWInfoView");
            // Keeps the info panel from catching pointer input meant for widgets underneath.
            InfoView.RaycastTarget = false;
        }


        /// <summary>
        /// Stacks the widgets vertically: icon, name, type, the status row, then values, followed
        /// by optional rows at y, each advancing y by its height plus VerticalSpace. The disconnect
        /// button, info panel and empty-state widgets are anchored separately.
        /// </summary>
        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            this.iconImage.CenterX = this.Width / 2.0f;
            this.iconImage.Top = this.TopMargin;

            this.nameLabel.CenterX = this.Width / 2.0f;
            this.nameLabel.Top = this.iconImage.Bottom + this.VerticalSpace;

            this.typeLabel.CenterX = this.Width / 2.0f;
            this.typeLabel.Top = this.nameLabel.Bottom + this.VerticalSpace * 0.5f;

            connectionStatusLabel.TrimSize();
            signalIcon.CenterY = connectionStatusLabel.CenterY = typeLabel.Bottom + VerticalSpace;
            // With no battery shown, the label and icon are centred as a pair: with Width 600 and
            // an active 24-pixel icon, the label centre moves to 300 + (24 + 16) / 2 = 320 and the
            // icon ends 16 pixels left of the label.
            if (batteryLabel.Hidden)
            {
                connectionStatusLabel.CenterX = this.Width * 0.5f;
                connectionStatusLabel.CenterX += signalIcon.Active ? (signalIcon.Width + 16f) * 0.5f : 0;
                signalIcon.Right = this.connectionStatusLabel.Left - 16f;
            }
            else
            {
                // With a battery shown, signal and status sit on the left and the battery label
                // and value badge sit on the right.
                signalIcon.Left = SideMargin;

                connectionStatusLabel.Left = signalIcon.Active ? signalIcon.Right + 16f : SideMargin;

                batteryLabel.TrimSize();
                batteryLabel.Right = Width - SideMargin;
                batteryLabel.Top = connectionStatusLabel.Top;

                batteryValueLabel.Right = batteryLabel.Left - 16f;
                batteryValueLabel.Top = signalIcon.Top;
            }

            this.valuesView.Size = new Vector2(Width, 108f);
            valuesView.Top = signalIcon.Bottom + VerticalSpace;
            valuesView.CenterX = Width / 2f;

            // y is the centre line of the next optional row; with the default spacing it starts 2
            // * 32 + 25 = 89 pixels below the values view.
            float y = valuesView.Bottom;
            y += 2 * VerticalSpace + 25;

            if (ShowCrank)
            {
                crankLabel.Left = SideMargin;
                crankLabel.CenterY = y;

                crankInputField.CenterX = Width * 0.5f;
                crankInputField.CenterY = y;

                crankButton.Right = Width - SideMargin;
                crankButton.CenterY = y;

                // Each fixed-height row moves the cursor down by VerticalSpace + 50, which is 82
                // pixels with the defaults.
                y += VerticalSpace + 50;
            }

            if (ShowCalibration)
            {
                calibrationLabel.Left = SideMargin;
                calibrationLabel.CenterY = y;

                CalibrationButton.Right = Width - SideMargin;
                CalibrationButton.CenterY = y;

                y += VerticalSpace + 50;
            }

            if (ShowTrainer)
            {
                classicTrainerLabel.Left = SideMargin;
                // The two trainer labels straddle the row centre: the trainer name sits above y
                // and the tire size sits below it, offset by half of each other's height, while
                // the change button is centred on y.
                classicTrainerLabel.CenterY = y - tireSizeLabel.Height / 2f;

                tireSizeLabel.Left = 2 * SideMargin;
                tireSizeLabel.CenterY = y + classicTrainerLabel.Height / 2f;

                ChangeTrainerButton.Right = Width - SideMargin;
                ChangeTrainerButton.CenterY = y;
                y += VerticalSpace + tireSizeLabel.Height + classicTrainerLabel.Height;
            }

            // Visibility follows only ShowDebugSupportsGearing here, so every relayout re-applies
            // it.
            debugSupportsGearingLabel.Hidden = !ShowDebugSupportsGearing;
            if (ShowDebugSupportsGearing)
            {
                debugSupportsGearingLabel.Size = new Vector2(225, 50);
                debugSupportsGearingLabel.Left = SideMargin;
                debugSupportsGearingLabel.CenterY = y;
            }

            // Anchored to the bottom-right corner, independent of how many optional rows were laid
            // out above.
            DisconnectButton.Right = Width - SideMargin;
            DisconnectButton.Bottom = Height - BottomMargin;

            // Skipped once the panel has been moved under another parent, leaving its placement to
            // that parent.
            if (InfoView.Parent == transform)
            {
                InfoView.Size = new Vector2(Width - 2 * SideMargin, 188);
                InfoView.Left = SideMargin;
                InfoView.Bottom = DisconnectButton.Top - VerticalSpace;
            }

            emptyLabel.TrimSize(Width - 2 * SideMargin);
            emptyLabel.CenterX = Width * 0.5f;

            filterLabel.TrimSize(emptyLabel.Width);
            filterLabel.CenterX = Width * 0.5f;

            DisplayAllButton.CenterX = filterLabel.CenterX;
            DisplayAllButton.CenterY = Height * 0.8f;

            // Splits the free space between the icon and the display-all button into three equal
            // gaps around the two labels, e.g. icon bottom 100, button top 640 and label heights
            // 40 and 60 give (640 - 100 - 40 - 60) / 3 ≈ 146.7.
            float margin = (DisplayAllButton.Top - this.iconImage.Bottom - emptyLabel.Height - filterLabel.Height) / 3.0f;
            emptyLabel.Top = this.iconImage.Bottom + margin;
            filterLabel.Top = emptyLabel.Bottom + margin;

            DebugButton.Left = SideMargin;
            // Places the debug button below the view's own bottom edge, offset by BottomMargin.
            DebugButton.Top = Height + BottomMargin;
        }

        /// <summary>
        /// Blanks every value slot, since null value and units become empty strings in
        /// SetValueUnits, then hides the battery widgets and clears the info panel.
        /// </summary>
        public override void Clear()
        {
            base.Clear();
            for (int i = 0; i < ValuesCount; i++)
            {
                SetValueUnits(i, null, null);
            }
            SetBattery(null);

            InfoView.Clear();
        }
        public override void SetName(string value)
        {
            base.SetName(value);
            nameLabel.TrimSize();
        }
        /// <summary>
        /// Switches between the device details and the placeholder; returns early when the
        /// requested state is already shown.
        /// </summary>
        public virtual void ShowEmpty(bool isEmpty = true)
        {
            if (showEmpty == isEmpty)
            {
                return;
            }

            showEmpty = isEmpty;
            nameLabel.Hidden = isEmpty;
            typeLabel.Hidden = isEmpty;
            // The signal icon also stays hidden when no signal strength is known.
            signalIcon.Hidden = isEmpty || SignalStrength == null;
            connectionStatusLabel.Hidden = isEmpty;
            batteryValueLabel.Hidden = isEmpty;
            batteryLabel.Hidden = isEmpty;
            DisconnectButton.Hidden = isEmpty;

            // The optional rows reappear only if their own Show flag is also set.
            ShowCrankLengthViews(!isEmpty && ShowCrank);
            ShowCalibrationViews(!isEmpty && ShowCalibration);
            ShowClassicTrainerViews(!isEmpty && ShowTrainer);

            valuesView.Hidden = isEmpty;

            emptyLabel.Hidden = !isEmpty;
            // The filter hint and display-all button belong to the empty state and stay hidden
            // after the user has pressed display all.
            filterLabel.Hidden = !isEmpty || displayAllClicked;
            DisplayAllButton.Hidden = !isEmpty || displayAllClicked;
            iconImage.Hidden = false;

            // Debug widgets need the config gate, a non-empty view and their own flag all at once.
            debugSupportsGearingLabel.Hidden = !Debug || isEmpty || !ShowDebugSupportsGearing;
            DebugButton.Hidden = !Debug || isEmpty || !showDebugButton;

            InfoView.ShowEmpty(isEmpty);
        }
        protected virtual void ShowCrankLengthViews(bool show)
        {
            this.crankLabel.Active = show;
            this.crankInputField.Active = show;
            this.crankButton.Active = show;
        }
        protected virtual void ShowCalibrationViews(bool show)
        {
            this.calibrationLabel.Active = show;
            this.CalibrationButton.Active = show;
        }

        protected override void ShowClassicTrainerViews(bool show)
        {
            base.ShowClassicTrainerViews(show);
            ChangeTrainerButton.Active = show;
        }

        /// <summary>
        /// The filter hint names the source type, and typeLabel was resized, so a relayout is
        /// requested.
        /// </summary>
        public override void SetSourceType(DeviceSourceType value)
        {
            base.SetSourceType(value);
            typeLabel.TrimSize();
            filterLabel.Text = I18n.Settings.Get("deviceScanFilterDescription", value.DisplayName());
            NeedsLayoutChildren = true;
        }
        /// <summary>
        /// A non-null array must hold at least two entries, the value at 0 and the units at 1; a
        /// null array clears the slot.
        /// </summary>
        public virtual void SetValueUnits(int index, string[] valueUnit)
        {
            SetValueUnits(index, valueUnit != null ? valueUnit[0] : null, valueUnit != null ? valueUnit[1] : null);
        }
        public virtual void SetValueUnits(int index, string value, string units)
        {
            // An out-of-range index is logged and ignored instead of throwing.
            if (index < 0 || index >= ValuesCount)
            {
                log.Warn("Index {Index} out of bounds, should be <0;{ValuesCount}), ignoring", index, ValuesCount);
                return;
            }
            // Null becomes an empty string and units are upper-cased, so "rpm" is shown as "RPM".
            this.valuesView.SetValueUnits(index, value ?? "", units?.ToUpper() ?? "");
        }
        /// <summary>
        /// Null hides both battery widgets; any other string shows them with that text.
        /// </summary>
        public void SetBattery(string value)
        {
            if (value == null)
            {
                batteryLabel.Hidden = true;
                batteryValueLabel.Hidden = true;
                return;
            }
            batteryLabel.Hidden = false;
            batteryValueLabel.Hidden = false;
            batteryValueLabel.Text = value;
        }

        public void SetCrankLength(double value)
        {
            crankInputField.Text = "";
        }

        /// <summary>
        /// Shows the shared indicator over the input field while a crank-length read is running.
        /// </summary>
        public void SetRequestCrankRunning(bool running)
        {
            crankIndicator.SetTarget(crankInputField);
            if (running) crankIndicator.Show();
            else crankIndicator.Hide();
        }

        /// <summary>
        /// Shows the shared indicator over the confirm button while a crank-length write is
        /// running; whichever of the two methods was called last owns the indicator.
        /// </summary>
        public void SetSetCrankRunning(bool running)
        {
            crankIndicator.SetTarget(crankButton);
            if (running) crankIndicator.Show();
            else crankIndicator.Hide();
        }

        /// <summary>
        /// Picks one of three texts; the gear is shown only when gearing is supported, with two
        /// decimals, so 3.456 becomes "Current gear: 3.46".
        /// </summary>
        public void SetDebugSupportsGearing(bool supports, double? gear = null)
        {
            if (supports && gear != null)
                debugSupportsGearingLabel.Text = $"Current gear: {gear.Value:0.00}";
            else if (supports)
                debugSupportsGearingLabel.Text = $"Supports gearing";
            else
                debugSupportsGearingLabel.Text = $"Does not support gearing";
        }

        /// <summary>
        /// Uses the same visibility rule as ShowEmpty and raises DisplayAllButtonVisibilityChanged
        /// only when the debug button actually flips.
        /// </summary>
        public void ShowDebugButton(bool show)
        {
            var wasHidden = DebugButton.Hidden;
            showDebugButton = show;
            DebugButton.Hidden = !Debug || showEmpty || !showDebugButton;
            if (wasHidden != DebugButton.Hidden)
                DisplayAllButtonVisibilityChanged?.Invoke();
        }

        /// <summary>
        /// One-way switch: it hides the filter hint and button for good and then asks the
        /// controller to list all sensors.
        /// </summary>
        private void OnDisplayAllClick()
        {
            this.displayAllClicked = true;
            this.filterLabel.Hidden = true;
            this.DisplayAllButton.Hidden = true;
            this.Controller.DisplayAllSensors();
        }

        /// <summary>
        /// The disconnect button only calls the externally assigned action; nothing happens when
        /// none is set.
        /// </summary>
        private void OnDisconnectButtonClicked()
        {
            DisconnectButtonAction?.Invoke();
        }

        /// <summary>
        /// These setters pass the value straight to InfoView, which handles display and clearing.
        /// </summary>
        public void SetManufacturer(string value)
        {
            InfoView.SetManufacturer(value);
        }
        public void SetFwRevision(string value)
        {
            InfoView.SetFwRevision(value);
        }
        public void SetSwRevision(string value)
        {
            InfoView.SetSwRevision(value);
        }
        public void SetHwRevision(string value)
        {
            InfoView.SetHwRevision(value);
        }
        public void SetSerial(string value)
        {
            InfoView.SetSerial(value);
        }
        public void SetModel(string value)
        {
            InfoView.SetModel(value);
        }
        public void SetLocation(string value)
        {
            InfoView.SetLocation(value);
        }
    }
}
