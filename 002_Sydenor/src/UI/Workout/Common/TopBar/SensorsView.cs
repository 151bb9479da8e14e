/*
 * Draws the workout top bar's status strip: a network icon, a trainer icon, then heart-rate, power
 * and cadence labels grouped by sensor state. Each sensor label is in exactly one of three lists:
 * not connected, connected without a reading, or showing a value. UpdateSensorIcon moves a label
 * between these lists, recolors it and flags a relayout, but only when its state changes.
 * LayoutChildren places the groups left to right with separators between them. It also stretches
 * an invisible button over the sensor area; that button opens the paired-devices screen through
 * the controller. The controller is attached in Awake and drives every update on a timer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Sydenor.Backend.NetworkChecking;
using Sydenor.UI.Common;
using Sydenor.UI.Common.Buttons;
using Sydenor.UI.Common.Consts;
using Sydenor.UI.Common.Factories;
using Sydenor.UI.Common.Navigation;
using Sydenor.UI.Common.ScreenSystem;
using Sydenor.UI.Common.Styles;
using Sydenor.UI.Device;
using Sydenor.UI.Device.Extensions;
using PeldaRia.UI;
using PeldaRia.UI.Controller;
using PeldaRia.Utils.Units;
using Sydenor.Backend.DeviceSet;
using Sydenor.Backend.User;
using UnityEngine;

namespace Sydenor.UI.Workout.Common.TopBar
{
    public class SensorsView : UIRect
    {
        /// <summary>
        /// Gap in pixels between the status icons, the separators and the sensor groups.
        /// </summary>
        private const int IconsSpacing = 24;
        private const int LeftOffset = 32;

        private const string NetworkConnectedIconPath = "Images/Workouts/Icons/icon-network-connected";
        private const string NetworkDisconnectedIconPath = "Images/Workouts/Icons/icon-network-disconnected";
        private const string TrainerReadyIconPath = "Images/Workouts/Icons/icon-trainer-ready";
        private const string TrainerNotReadyIconPath = "Images/Workouts/Icons/icon-trainer-not-ready";
        private const string HeartRateIconPath = "Images/Workouts/Icons/icon-hr";
        private const string CadenceIconPath = "Images/Workouts/Icons/icon-cadence";
        private const string PowerIconPath = "Images/Workouts/Icons/icon-power";

        /// <summary>
        /// The three lists never share a label, and together they always hold all three sensor
        /// labels. List order sets on-screen order within a group, and a label that moves into a
        /// list is appended at its end.
        /// </summary>
        private readonly List<UIImageLabel> disconnectedDevices = new List<UIImageLabel>();
        private readonly List<UIImageLabel> connectedDevices = new List<UIImageLabel>();
        private readonly List<UIImageLabel> devicesWithValue = new List<UIImageLabel>();
        /// <summary>
        /// Maps each attribute to its label; only heart rate, power and cadence are registered.
        /// </summary>
        private readonly Dictionary<UiSydenorAttribute, UIImageLabel> sensorLabels =
            new Dictionary<UiSydenorAttribute, UIImageLabel>();

        private UIImage networkConnectionStatusIcon;
        private UIImage trainerConnectionStatusIcon;

        private UIImageLabel heartRateLabel;
        private UIImageLabel powerLabel;
        private UIImageLabel cadenceLabel;

        private UIImage sensorsSeparator;
        private UIImage disconnectedSensorsSeparator;

        private UIButton devicesFakeButton;

        private Sprite networkConnectedSprite;
        private Sprite networkDisconnectedSprite;
        private Sprite trainerReadySprite;
        private Sprite trainerNotReadySprite;
        /// <summary>
        /// Last applied network state. Its starting value of false matches the disconnected sprite
        /// set in Initialize, so a first update of false leaves the icon untouched.
        /// </summary>
        private bool networkConnected;
        private bool trainerReady;

        private SensorsViewController controller;

        protected override void Awake()
        {
            base.Awake();
            // Added to the same GameObject, where the controller finds this view with
            // GetComponent; Initialize uses this controller to wire up the fake button.
            controller = this.AddComponent<SensorsViewController>();
        }

        protected override void Initialize()
        {
            base.Initialize();

            networkConnectionStatusIcon = Create<UIImage>(transform);
            networkConnectionStatusIcon.name = "networkConnectionStatusIcon";
            networkConnectedSprite = Resources.Load<Sprite>(NetworkConnectedIconPath);
            networkDisconnectedSprite = Resources.Load<Sprite>(NetworkDisconnectedIconPath);
            networkConnectionStatusIcon.Sprite = networkDisconnectedSprite;
            // Status icons are drawn at half the sprite's native size. They start red, with the
            // not-connected sprite, until the first update says otherwise.
            networkConnectionStatusIcon.Size = networkConnectionStatusIcon.NativeSize / 2f;
            networkConnectionStatusIcon.Color = Colors.Workouts.ImperialRed;

            trainerConnectionStatusIcon = Create<UIImage>(transform);
            trainerConnectionStatusIcon.name = "trainerConnectionStatusIcon";
            trainerReadySprite = Resources.Load<Sprite>(TrainerReadyIconPath);
            trainerNotReadySprite = Resources.Load<Sprite>(TrainerNotReadyIconPath);
            trainerConnectionStatusIcon.Sprite = trainerNotReadySprite;
            trainerConnectionStatusIcon.Size = trainerConnectionStatusIcon.NativeSize / 2f;
            trainerConnectionStatusIcon.Color = Colors.Workouts.ImperialRed;

            heartRateLabel = ImageLabelFactory.Design3.Create(transform, "heartRateLabel", LabelStyles.Text18Bold,
                Resources.Load<Sprite>(HeartRateIconPath), Colors.Design3.NonContextual.Eucalyptus.Default, iconSpacing:-1);
            heartRateLabel.Image.Size = heartRateLabel.Image.NativeSize / 2f;
            // Sensor labels start as grey icons with hidden text, which matches the disconnected
            // list they are added to below.
            heartRateLabel.Label.Hidden = true;
            heartRateLabel.Image.Color = Colors.Workouts.White24;

            cadenceLabel = ImageLabelFactory.Design3.Create(transform, "cadenceLabel", LabelStyles.Text18Bold,
                Resources.Load<Sprite>(CadenceIconPath), Colors.Design3.NonContextual.Eucalyptus.Default, iconSpacing:-1);
            cadenceLabel.Image.Size = cadenceLabel.Image.NativeSize / 2f;
            cadenceLabel.Label.Hidden = true;
            cadenceLabel.Image.Color = Colors.Workouts.White24;

            powerLabel = ImageLabelFactory.Design3.Create(transform, "powerLabel", LabelStyles.Text18Bold,
                Resources.Load<Sprite>(PowerIconPath), Colors.Design3.NonContextual.Eucalyptus.Default, iconSpacing:-1);
            powerLabel.Image.Size = powerLabel.Image.NativeSize / 2f;
            powerLabel.Label.Hidden = true;
            powerLabel.Image.Color = Colors.Workouts.White24;

            sensorLabels.Add(UiSydenorAttribute.HeartRate, heartRateLabel);
            disconnectedDevices.Add(heartRateLabel);

            sensorLabels.Add(UiSydenorAttribute.Power, powerLabel);
            disconnectedDevices.Add(powerLabel);

            sensorLabels.Add(UiSydenorAttribute.Cadence, cadenceLabel);
            disconnectedDevices.Add(cadenceLabel);

            sensorsSeparator = CreateSeparatorImage();
            disconnectedSensorsSeparator = CreateSeparatorImage();
            // The second separator stays hidden until layout finds at least one disconnected
            // sensor.
            disconnectedSensorsSeparator.Hidden = true;

            // Transparent, text-less button used only as a click and navigation target over the
            // sensor area; LayoutChildren sets its bounds.
            devicesFakeButton = ButtonFactory.Create(transform, string.Empty, null, ButtonSize.Plain, Sydenor.UI.Common.Factories.ButtonStyle.Plain);
            devicesFakeButton.name = "devicesFakeButton";
            devicesFakeButton.BackgroundColor = Colors.Clear;
            
            devicesFakeButton.OnClick.AddListener(controller.GoToSensorsScreen);
        }

        private UIImage CreateSeparatorImage()
        {
            var separator = Create<UIImage>(transform, "separator");
            // One pixel wide and 48 pixels tall.
            separator.Size = new Vector2(1, 48);
            separator.Color = Colors.Workouts.White16;

            return separator;
        }

        public void UpdateSensorIcon(UiSydenorAttribute attribute, bool connected, double value)
        {
            var label = GetSensorLabelForAttribute(attribute);
            if (label == null)
            {
                return;
            }

            // Checks run in a fixed order. A missing connection overrides any value. Then NaN
            // means connected but with no reading yet. Otherwise the value is shown.
            if (!connected)
            {
                UpdateSensorIconDisconnected(label);
                return;
            }

            if (double.IsNaN(value))
            {
                UpdateSensorIconValueNaN(label);
                return;
            }

            UpdateSensorIconValueValid(attribute, value, label);
        }

        public void UpdateNetworkConnection(bool connected)
        {
            // Touches the icon only when the state changes, so the half-second polling does not
            // reassign sprites on every tick.
            if (connected != networkConnected)
            {
                networkConnectionStatusIcon.Sprite = connected ? networkConnectedSprite : networkDisconnectedSprite;
                networkConnectionStatusIcon.Color = connected ? Colors.Design3.NonContextual.Eucalyptus.Default : Colors.Workouts.ImperialRed;
                networkConnected = connected;
            }
        }

        public void UpdateTrainerReady(bool ready)
        {
            if (ready != trainerReady)
            {
                trainerConnectionStatusIcon.Sprite = ready ? trainerReadySprite : trainerNotReadySprite;
                trainerConnectionStatusIcon.Color = ready ? Colors.Design3.NonContextual.Eucalyptus.Default : Colors.Workouts.ImperialRed;
                trainerReady = ready;
            }
        }

        private void UpdateSensorIconDisconnected(UIImageLabel label)
        {
            // The guard makes repeated calls no-ops. On entry the label is removed from both other
            // lists, greyed, its text cleared and hidden, and trimmed down to the icon alone.
            if (!disconnectedDevices.Contains(label))
            {
                connectedDevices.Remove(label);
                devicesWithValue.Remove(label);
                disconnectedDevices.Add(label);
                NeedsLayoutChildren = true;
                label.Image.Color = Colors.Workouts.White24;
                label.Text = string.Empty;
                label.Label.Hidden = true;
                label.TrimSize();
            }
        }

        private void UpdateSensorIconValueNaN(UIImageLabel label)
        {
            if (!connectedDevices.Contains(label))
            {
                disconnectedDevices.Remove(label);
                devicesWithValue.Remove(label);
                connectedDevices.Add(label);
                NeedsLayoutChildren = true;
                // Connected with no reading: the icon takes the Malachite color and the text stays
                // hidden.
                label.Image.Color = Colors.Workouts.Malachite;
                label.Text = string.Empty;
                label.Label.Hidden = true;
                label.TrimSize();
            }
        }

        private void UpdateSensorIconValueValid(UiSydenorAttribute attribute, double value, UIImageLabel label)
        {
            // Only the first valid reading moves the label and shows its text. Later readings go
            // straight to SetLabelValue, so the number refreshes on every tick.
            if (!devicesWithValue.Contains(label))
            {
                disconnectedDevices.Remove(label);
                connectedDevices.Remove(label);
                devicesWithValue.Add(label);
                NeedsLayoutChildren = true;
                label.Image.Color = Colors.Design3.NonContextual.Eucalyptus.Default;
                label.Label.Hidden = false;
                // The label's own layout must rerun, because its text was hidden until now.
                label.NeedsLayoutChildren = true;
            }
            SetLabelValue(label, attribute, value);
        }

        private void SetLabelValue(UIImageLabel label, UiSydenorAttribute attribute, double value)
        {
            // Always formatted with UnitSystem.Metric.
            var attributeValueParts =
                attribute.FormatAttributeParts(value, UnitSystem.Metric);

            // Joins the first two parts with a space and uppercases the second. TrimSize then lets
            // the label's width follow the text, and that width feeds GetItemsWidth on the next
            // layout.
            label.Text = attributeValueParts[0] + " " + attributeValueParts[1].ToUpper();
            label.TrimSize();
        }

        private float GetItemsWidth(List<UIImageLabel> items)
        {
            // Sum of the widths plus one gap between each pair. Three 40-pixel labels give 120 + 2
            // × 24 = 168; an empty list gives 0.
            return items.Sum(i => i.Width) + (items.Count > 0 ? (items.Count - 1) * IconsSpacing : 0);
        }

        private UIImageLabel GetSensorLabelForAttribute(UiSydenorAttribute attribute)
        {
            // The dictionary indexer throws KeyNotFoundException for any attribute other than the
            // three registered ones.
            return sensorLabels[attribute];
        }

        public void SetPrefferedWidth()
        {
            // Runs layout first, because the fake button's right edge, which marks the end of the
            // content, is computed there.
            LayoutChildren();
            Width = devicesFakeButton.Right;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            // Fixed chain from the left: the network icon at 32, then the trainer icon, then the
            // first separator. Each is IconsSpacing apart and vertically centered.
            networkConnectionStatusIcon.Left = LeftOffset;
            networkConnectionStatusIcon.CenterY = CenterY;

            trainerConnectionStatusIcon.Left = networkConnectionStatusIcon.Right + IconsSpacing;
            trainerConnectionStatusIcon.CenterY = CenterY;

            sensorsSeparator.CenterY = CenterY;
            sensorsSeparator.Left = trainerConnectionStatusIcon.Right + IconsSpacing;

            devicesFakeButton.Height = Height;
            // The click area starts at the first separator; its width is set at the end to cover
            // every group.
            devicesFakeButton.Left = sensorsSeparator.Right;

            var devicesLeft = sensorsSeparator.Right + IconsSpacing;
            var width = GetItemsWidth(disconnectedDevices);
            // Each group gets a rect exactly as wide as its content, so centered alignment just
            // packs its items from devicesLeft.
            HorizontalLayout.LayoutGroup(
                disconnectedDevices,
                new Rect(devicesLeft, 0, width, Height),
                IconsSpacing, HorizontalAlignment.Center);
            // The second separator, between the disconnected group and the rest, appears only when
            // that group has items; devicesLeft then moves past it. With a single 40-pixel label
            // at D, the separator sits at D+64 and devicesLeft becomes D+89.
            if (disconnectedDevices.Count > 0)
            {
                disconnectedSensorsSeparator.Active = true;
                disconnectedSensorsSeparator.CenterY = CenterY;
                disconnectedSensorsSeparator.Left = devicesLeft + width + IconsSpacing;
                devicesLeft = disconnectedSensorsSeparator.Right + IconsSpacing;
            }
            else
            {
                disconnectedSensorsSeparator.Hidden = true;
            }

            width = GetItemsWidth(connectedDevices);
            HorizontalLayout.LayoutGroup(
                connectedDevices,
                new Rect(devicesLeft, 0, width, Height),
                IconsSpacing, HorizontalAlignment.Center);
            // Empty groups take no space and add no gap.
            if (connectedDevices.Count > 0)
            {
                devicesLeft += width + IconsSpacing;
            }

            width = GetItemsWidth(devicesWithValue);
            HorizontalLayout.LayoutGroup(
                devicesWithValue,
                new Rect(devicesLeft, 0, width, Height),
                IconsSpacing, HorizontalAlignment.Center);
            if (devicesWithValue.Count > 0)
            {
                devicesLeft += width + IconsSpacing;
            }

            // devicesLeft includes the gap after the last separator or non-empty group, so the
            // button reaches IconsSpacing past it.
            devicesFakeButton.Width = devicesLeft - devicesFakeButton.Left;
        }
        
        public Node Navigation(UINavigation navigation)
        {
            // Registers only the fake button, so navigation treats the whole sensor strip as one
            // target.
            return navigation.Add(devicesFakeButton.ButtonComponent);
        }
    }
}
