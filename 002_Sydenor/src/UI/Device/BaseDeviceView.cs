/*
 * Base for a row that describes one device: type icon and name, device name, connection status,
 * signal icon, optional classic trainer and tire size lines, and a virtual shifting badge.
 * Initialize creates every child with its style; subclasses place them in LayoutChildren. Callers
 * feed data through the setters, which change text, colors and visibility and then mostly flag a
 * relayout. Type, set by SetSourceType, also decides what SetConnectionStatus shows when no status
 * is known, so set the source type before the status.
 */
using System;
using PeldaRia.UI;
using Sydenor.Backend.Device;
using Sydenor.Backend.Device.ClassicTrainers;
using Sydenor.Backend.Device.Trainers;
using Sydenor.UI.Common.Factories;
using UnityEngine;
using PeldaRia.Utils;
using PeldaRia.Logging;
using Sydenor.Backend.Device.Tire;
using Sydenor.UI.Common.Consts;
using Sydenor.UI.Device.Extensions;
using Sydenor.Backend.Translation;

namespace Sydenor.UI.Device {
    public abstract class BaseDeviceView : UIView {
        protected const int TrainerLabelWidth = 225;
        protected const int TireLabelWidth = 200;

        /// <summary>
        /// Keeps the last value passed to SetSignalStrength, even one that failed validation and
        /// left the icon hidden.
        /// </summary>
        protected SignalStrength SignalStrength { get; private set; }

        bool showTrainer;

        protected UILabel nameLabel;
        protected UILabel typeLabel;
        protected UIImage iconImage;
        protected UIImage signalIcon;
        protected UILabel connectionStatusLabel;

        protected UILabel classicTrainerLabel;
        protected UILabel tireSizeLabel;

        /// <summary>
        /// Read by SetConnectionStatus to pick the text for a missing status.
        /// </summary>
        protected DeviceSourceType Type;

        protected UIImage virtualShiftingIcon;
        protected UILabel virtualShiftingLabel;

        protected override void Initialize() {
            base.Initialize();

            iconImage = UIRect.Create<UIImage>(transform, nameof(iconImage));
            iconImage.Color = Sydenor.UI.Common.Consts.Colors.Design3.Icon.Inactive;

            typeLabel = LabelFactory.Design3.Create(
                parent: transform,
                name: nameof(typeLabel),
                style: Sydenor.UI.Common.Styles.LabelStyles.Text32ExtraBold,
                color: Sydenor.UI.Common.Consts.Colors.Design3.Text.Default
            );
            typeLabel.Alignment = TextAnchor.MiddleLeft;
            
            nameLabel = LabelFactory.Design3.Create(
                parent: transform,
                name: nameof(nameLabel),
                style: Sydenor.UI.Common.Styles.LabelStyles.Text24Bold,
                color: Sydenor.UI.Common.Consts.Colors.Design3.Text.Muted
            );
            nameLabel.Alignment = TextAnchor.MiddleLeft;

            signalIcon = UIRect.Create<UIImage>(transform, nameof(signalIcon));
            signalIcon.Size = new Vector2(32,32);
            signalIcon.Color = Sydenor.UI.Common.Consts.Colors.Design3.NonContextual.Eucalyptus.Default;
            // Stays hidden until SetSignalStrength receives a valid strength.
            signalIcon.Hidden = true;

            connectionStatusLabel = LabelFactory.Design3.Create(
                parent: transform,
                name: nameof(connectionStatusLabel),
                style: Sydenor.UI.Common.Styles.LabelStyles.Text20Bold,
                color: Sydenor.UI.Common.Consts.Colors.Design3.NonContextual.Eucalyptus.Default
            );
            
            classicTrainerLabel = LabelFactory.Design3.Create(
                parent: transform,
                name: nameof(classicTrainerLabel),
                style: Sydenor.UI.Common.Styles.LabelStyles.Text24,
                color: Colors.Design3.Text.Muted
            );
            classicTrainerLabel.Alignment = TextAnchor.MiddleLeft;

            tireSizeLabel = LabelFactory.Design3.Create(
                parent: transform,
                name: nameof(tireSizeLabel),
                style: Sydenor.UI.Common.Styles.LabelStyles.Text24,
                color: Colors.Design3.Text.Muted
            );
            tireSizeLabel.Alignment = TextAnchor.MiddleLeft;

            virtualShiftingLabel = LabelFactory.Design3.Create(
                parent: transform,
                name: nameof(virtualShiftingLabel),
                style: Sydenor.UI.Common.Styles.LabelStyles.Text20Bold,
                color: Colors.Design3.NonContextual.JeansBlue.Default,
                text:  I18n.Get("CyclingPairedDevicesVirtualShiftingReady")
            );
            // Both the badge and its label start hidden; only
            // SetInternalVirtualShiftingPossibility(true) shows them.
            virtualShiftingLabel.Hidden = true;

            virtualShiftingIcon = UIRect.Create<UIImage>(transform, nameof(virtualShiftingIcon));
            virtualShiftingIcon.Sprite = Resources.Load<Sprite>("Images/Design3/Devices/icon-handlebars");
            virtualShiftingIcon.Size = new Vector2(32,32);
            virtualShiftingIcon.Color = Colors.Design3.NonContextual.JeansBlue.Default;
            virtualShiftingIcon.Hidden = true;
        }

        public virtual bool ShowTrainer {
            get => showTrainer;

            set {
                if (value == showTrainer) {
                    // An unchanged value returns early, so repeated sets cause no view toggling or
                    // relayout.
                    return;
                }

                showTrainer = value;
                // Toggles the trainer and tire labels through the overridable hook, so subclasses
                // can show or hide extra views with them.
                ShowClassicTrainerViews(ShowTrainer);
                NeedsLayoutChildren = true;
            }
        }

        /// <summary>
        /// Passes null to each setter: the name becomes empty, the status takes the no-status
        /// branch, and the signal follows SetSignalStrength's handling of null.
        /// </summary>
        public virtual void Clear() {
            SetName(null);
            SetConnectionStatus(null);
            SetSignalStrength(null);
        }

        public virtual void SetName(string value) {
            nameLabel.Text = value ?? "";
        }

        public void SetInternalVirtualShiftingPossibility(bool value)
        {
            // Icon and label always change together, so the badge is never half shown.
            virtualShiftingIcon.Hidden = !value;
            virtualShiftingLabel.Hidden = !value;
        }

        public virtual void SetConnectionStatus(DeviceConnectionStatus? value) {
            switch (value) {
                // Connected and Connecting leave the virtual shifting badge as it was. Only
                // Disconnected and the no-status branch hide it.
                case DeviceConnectionStatus.Connected:
                    connectionStatusLabel.Text = I18n.Settings.Get("devicesConnected");
                    connectionStatusLabel.Color = Sydenor.UI.Common.Consts.Colors.Design3.NonContextual.Eucalyptus.Default;
                    break;
                case DeviceConnectionStatus.Connecting:
                    connectionStatusLabel.Text = I18n.Settings.Get("devicesConnecting");
                    connectionStatusLabel.Color = Sydenor.UI.Common.Consts.Colors.Design3.NonContextual.Eucalyptus.Muted;
                    break;
                case DeviceConnectionStatus.Disconnected:
                    connectionStatusLabel.Text = I18n.Settings.Get("devicesDisconnected");
                    connectionStatusLabel.Color = Sydenor.UI.Common.Consts.Colors.Design3.Text.Subtle;
                    SetInternalVirtualShiftingPossibility(false);
                    break;
                // Reached for null or any other status. Heart rate, cadence, controllable and
                // remote control devices read "optional"; any other type shows an empty status.
                default:
                    switch (Type) {
                        
                        case DeviceSourceType.HeartRate:
                        case DeviceSourceType.CyclingCadence:
                        case DeviceSourceType.CyclingControllable:
                        case DeviceSourceType.RemoteControl:
                            connectionStatusLabel.Text = I18n.Settings.Get("optional");
                            connectionStatusLabel.Color = Sydenor.UI.Common.Consts.Colors.Design3.Text.Subtle;
                            break;
                        default:
                            connectionStatusLabel.Text = "";
                            break;
                    }
                    SetInternalVirtualShiftingPossibility(false);
                    break;
            }

            // Resizes the label to the new text before the relayout places it.
            connectionStatusLabel.TrimSize();
            NeedsLayoutChildren = true;
        }

        public virtual void SetSignalStrength(SignalStrength signalStrength) {
            SignalStrength = signalStrength;
            // An invalid strength hides the icon and keeps the previous sprite; a valid one shows
            // it with a sprite chosen for that strength.
            if (!SignalStrength.IsValid(signalStrength)) {
                signalIcon.Hidden = true;
                return;
            }
            signalIcon.Hidden = false;
            signalIcon.Sprite = Utils.GetSignalStrengthSprite(signalStrength);
        }

        public virtual void SetSourceType(DeviceSourceType value) {
            Type = value;
            string displayName = Type.DisplayName();
            
            // Icon art is loaded from Resources by a path chosen for the source type, and is
            // always shown at 80×80.
            iconImage.Sprite = Resources.Load<Sprite>(Utils.GetIconPath(value));
            
            iconImage.Size = new Vector2(80, 80);
            // Power sources get a taller, wrapping type label, since the name may need two lines.
            // Other types keep whatever height and wrap the label already has.
            if (Type == DeviceSourceType.CyclingPower) {
                typeLabel.Height = 78;
                typeLabel.EnableWordWrapping = true;
            }
            typeLabel.Text = displayName;
            NeedsLayoutChildren = true;
        }

        public virtual void SetTrainerData(ClassicTrainerParameters classicTrainer, TireSize tireSize) {
            // A null trainer hides the trainer and tire lines but keeps their old text; the text
            // is only refreshed when a trainer is given.
            if (classicTrainer == null) {
                ShowTrainer = false;
                return;
            }
            ShowTrainer = true;
            // Adds the resistance level in parentheses only when one exists: brand B, name N and
            // level 5 give "B N (5)"; with no level, "B N".
            string resistanceLevel = classicTrainer.ResistanceLevel == null ? "" : $" ({classicTrainer.ResistanceLevel})";

            classicTrainerLabel.Text = $"{classicTrainer.Brand} {classicTrainer.Name}{resistanceLevel}";
            // tireSize is dereferenced whenever classicTrainer is non-null, so callers must pass
            // both together.
            tireSizeLabel.Text = tireSize.Name;
            
            classicTrainerLabel.TrimSize();
            tireSizeLabel.TrimSize();
        }
        protected virtual void ShowClassicTrainerViews(bool show) {
            // Uses Active, which switches the labels' objects on or off, unlike the Hidden flag
            // used for the other optional views.
            classicTrainerLabel.Active = show;
            tireSizeLabel.Active = show;
        }
    }
}
