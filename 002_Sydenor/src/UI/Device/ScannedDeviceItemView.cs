/*
 * One row of the scanned-device list: Initialize builds the device icon, name and manufacturer
 * labels, signal icon and interface badge, LayoutChildren positions them, and the setters called
 * by the list's data source fill them. The name label sits at the vertical centre when the
 * manufacturer label is hidden and above it otherwise, so SetManufacturer requests a relayout
 * whenever that visibility flips. SetInterface picks the badge from the connection interface, and
 * for ANT devices from the device type parsed out of the address, then requests a relayout because
 * the badge's size can change. SetSelected only swaps the background colour.
 */
using System;
using PeldaRia.UI;
using PeldaRia.UI.ListView;
using Sydenor.UI.Common.Factories;
using Sydenor.Backend.Device;
using Sydenor.Backend.Device.Ant;
using Sydenor.Backend.Device.Ant.HwInterface;
using Sydenor.Backend.Logging;
using PeldaRia.Logging;
using Sydenor.Backend.Utils;
using Sydenor.UI.Common;
using Sydenor.UI.Common.Consts;
using Sydenor.UI.Common.Styles;
using UnityEngine;

namespace Sydenor.UI.Device {
    public class ScannedDeviceItemView : UIListViewItem {
        /// <summary>
        /// Format for icon paths under Images/Icons; used for the ANT badges.
        /// </summary>
        private const string IconsPathFormat = "Images/Icons/{0}";

        private UIImage deviceIcon { get; set; }
        private UILabel nameLabel;
        private UILabel manufacturerLabel;
        private UIImage signalIcon;
        private UIImage interfaceImageView;

        protected override void Initialize() {
            base.Initialize();

            BackgroundColor = Colors.White;

            deviceIcon = UIRect.Create<UIImage>(transform, "deviceIcon");
            deviceIcon.Color = Colors.Design3.Icon.Inactive;

            nameLabel = LabelFactory.Design3.Create(transform, "nameLabel", LabelStyles.Text28ExtraBold, Colors.Design3.Text.Default);
            nameLabel.Width = 416;
            nameLabel.Height = 34;
            nameLabel.Alignment = TextAnchor.MiddleLeft;

            manufacturerLabel = LabelFactory.Design3.Create(transform, "manufacturerLabel", LabelStyles.Text24Bold, Colors.Design3.Text.Muted);
            manufacturerLabel.Width = 416;
            manufacturerLabel.Height = 34;
            manufacturerLabel.Alignment = TextAnchor.MiddleLeft;

            signalIcon = UIRect.Create<UIImage>(transform, "signalIcon");
            // Stays hidden until SetSignalStrength receives a valid value.
            signalIcon.Hidden = true;

            interfaceImageView = UIRect.Create<UIImage>(transform, "interfaceImageView");
            interfaceImageView.Color = Colors.Design3.Icon.Active;

            this.AddComponent<MouseOverPointer>();
        }

        /// <summary>
        /// Horizontally, the device icon starts 25 in from the left, the name 25 past the icon, the
        /// badge 25 in from the right and the signal icon 25 left of the badge. With the 152-high
        /// rows of the data source, the name's bottom lands at 72 and the manufacturer's top at 80,
        /// an 8-unit gap centred on 76.
        /// </summary>
        protected override void LayoutChildren() {
            base.LayoutChildren();

            deviceIcon.Left = 25;
            deviceIcon.CenterY = Height * 0.5f;

            // The name's left edge follows the device icon's width, which SetSourceType sets to
            // 64.
            nameLabel.Left = deviceIcon.Right + 25;
            if (manufacturerLabel.Hidden)
                nameLabel.CenterY = Height * 0.5f;
            else
                nameLabel.Bottom = Height * 0.5f - 4;

            manufacturerLabel.Left = nameLabel.Left;
            manufacturerLabel.Top = nameLabel.Bottom + 8;

            interfaceImageView.Right = Width - 25;
            interfaceImageView.CenterY = Height * 0.5f;

            signalIcon.Right = interfaceImageView.Left - 25;
            signalIcon.CenterY = Height * 0.5f;
        }

        public void SetName(string value) {
            // Null is shown as empty text.
            nameLabel.Text = value ?? "";
        }

        public void SetManufacturer(string value) {
            manufacturerLabel.Text = value ?? "";

            // A relayout is requested only when visibility actually flips, since the name label's
            // vertical position depends on it; the |= keeps any relayout already requested.
            if (string.IsNullOrEmpty(value)) {
                NeedsLayoutChildren |= !manufacturerLabel.Hidden;
                manufacturerLabel.Hidden = true;
            } else {
                NeedsLayoutChildren |= manufacturerLabel.Hidden;
                manufacturerLabel.Hidden = false;
            }
        }

        /// <summary>
        /// No relayout is requested because nothing in LayoutChildren depends on the signal icon's
        /// visibility.
        /// </summary>
        public void SetSignalStrength(SignalStrength signalStrength) {
            if (!SignalStrength.IsValid(signalStrength)) {
                signalIcon.Hidden = true;
            } else {
                signalIcon.Hidden = false;
                signalIcon.Sprite = Utils.GetSignalStrengthSprite(signalStrength);
            }
        }

        public void SetSourceType(DeviceSourceType value) {
            // The icon is forced to 64x64 whatever the sprite's own size.
            deviceIcon.Sprite = Resources.Load<Sprite>(Utils.GetIconPath(value));
            deviceIcon.Size = new Vector2(64, 64);
        }

        public void SetInterface(DeviceInfo info) {
            // Simulator shows the same Bluetooth badge as BLE; any interface without a case below
            // throws ArgumentOutOfRangeException.
            switch (info.Interface) {
                case ConnectionInterface.Simulator:
                    interfaceImageView.Sprite = Resources.Load<Sprite>("Images/Design3/Devices/icon-bluetooth");
                    interfaceImageView.Color = Colors.Design3.Icon.Active;
                    interfaceImageView.Size = new Vector2(40, 40);
                    break;
                case ConnectionInterface.BLE:
                    interfaceImageView.Sprite = Resources.Load<Sprite>("Images/Design3/Devices/icon-bluetooth");
                    interfaceImageView.Color = Colors.Design3.Icon.Active;
                    interfaceImageView.Size = new Vector2(40, 40);
                    break;
                case ConnectionInterface.WFTNP:
                    interfaceImageView.Sprite = Resources.Load<Sprite>("Images/Design3/Devices/icon-wifi-3");
                    interfaceImageView.Color = Colors.Design3.Icon.Active;
                    interfaceImageView.Size = new Vector2(40, 40);
                    break;
                case ConnectionInterface.ANT:
                    // For ANT the device type comes from parsing the address; type-specific badges
                    // are drawn white, while the generic ANT+ badge is tinted with the active icon
                    // colour.
                    var antChannelId = AntChannelId.FromString(info.Address);
                    switch (antChannelId.DeviceTypeId) {
                        case AntDeviceType.BikePower:
                            interfaceImageView.Sprite = Resources.Load<Sprite>(string.Format(IconsPathFormat, "Ant/ANT_PWR"));
                            interfaceImageView.Color = Colors.White;
                            break;
                        case AntDeviceType.FitnessEquipment:
                            interfaceImageView.Sprite = Resources.Load<Sprite>(string.Format(IconsPathFormat, "Ant/ANT_FE-C"));
                            interfaceImageView.Color = Colors.White;
                            break;
                        case AntDeviceType.HeartRate:
                            interfaceImageView.Sprite = Resources.Load<Sprite>(string.Format(IconsPathFormat, "Ant/ANT_HR"));
                            interfaceImageView.Color = Colors.White;
                            break;
                        case AntDeviceType.SpeedAndCadence:
                            interfaceImageView.Sprite = Resources.Load<Sprite>(string.Format(IconsPathFormat, "Ant/ANT_SC"));
                            interfaceImageView.Color = Colors.White;
                            break;
                        case AntDeviceType.CadenceOnly:
                            interfaceImageView.Sprite = Resources.Load<Sprite>(string.Format(IconsPathFormat, "Ant/ANT_CAD"));
                            interfaceImageView.Color = Colors.White;
                            break;
                        case AntDeviceType.SpeedOnly:
                            interfaceImageView.Sprite = Resources.Load<Sprite>(string.Format(IconsPathFormat, "Ant/ANT_SPD"));
                            interfaceImageView.Color = Colors.White;
                            break;
                        case AntDeviceType.StrideSpeedAndDistance:
                            interfaceImageView.Sprite = Resources.Load<Sprite>(string.Format(IconsPathFormat, "Ant/ANT_FSPD"));
                            interfaceImageView.Color = Colors.White;
                            break;
                        case AntDeviceType.Hub:
                        case AntDeviceType.RemoteControl:
                        case AntDeviceType.PowerBeam:
                            interfaceImageView.Sprite = Resources.Load<Sprite>(string.Format(IconsPathFormat, "antplus"));
                            interfaceImageView.Color = Colors.Design3.Icon.Active;
                            break;
                        default:
                            // The warning is written only when OncePerApp returns a logger; in
                            // every case the row falls back to the generic ANT+ badge.
                            log.OncePerApp("ScannedDeviceItemView.UnknownConnectionInterface", antChannelId.DeviceTypeId)?.Warn("Unknown ANT device type: {DeviceType}", antChannelId.DeviceTypeId);
                            interfaceImageView.Sprite = Resources.Load<Sprite>(string.Format(IconsPathFormat, "antplus"));
                            interfaceImageView.Color = Colors.Design3.Icon.Active;
                            break;
                    }
                    // ANT badges are drawn at half their sprite's native size, unlike the fixed
                    // 40x40 used for the other interfaces.
                    interfaceImageView.Size = interfaceImageView.NativeSize * 0.5f;
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(info.Interface), info.Interface, null);
            }

            // The badge size may have changed and the signal icon is placed relative to the badge,
            // so a relayout is requested.
            NeedsLayoutChildren = true;
        }

        public void SetSelected(bool selected = true) {
            // Unselected rows get a clear background, not the white set in Initialize.
            BackgroundColor = selected ? Colors.Design3.Background.Subtle : Colors.Clear;
        }
    }
}
