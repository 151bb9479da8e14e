/*
 * Mobile layout for one device source row. It starts from the base view and then positions the
 * labels, signal icon and change button with fixed pixel offsets from the edges. Setters that
 * change text length, such as the name, the value and the trainer data, set NeedsLayoutChildren so
 * that LayoutChildren runs again with the new label sizes.
 */
namespace Sydenor.UI.Device
{
    using Backend.Device;
    using Backend.Device.Tire;
    using Backend.Device.ClassicTrainers;
    using Backend.Device.Trainers;
    using global::PeldaRia.UI.Util;
    using UnityEngine;

    public class DeviceSourceViewMobile : DeviceSourceViewBase
    {
        /// <summary>
        /// Runs after the base setup, so these style overrides win over the base defaults for the
        /// type, name and icon.
        /// </summary>
        protected override void Initialize()
        {
            base.Initialize();

            typeLabel.FontSize = 24f;
            typeLabel.Alignment = TextAnchor.LowerLeft;

            nameLabel.Alignment = TextAnchor.LowerLeft;

            // Keeps the icon's RGB colour and sets only its alpha to 0.1. The centred icon is
            // drawn very faint.
            var c = iconImage.Color;
            c.a = 0.1f;
            iconImage.Color = c;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            // The left margin for the type and name labels, and the right margin for the unit
            // label. It reserves the signal icon's width plus 20 px of edge and 5 px of gap. For
            // example, a 30 px icon gives 55.
            var spacing = 20 + (int) signalIcon.Width + 5;

            iconImage.CenterX = Width * 0.5f;
            iconImage.CenterY = Height * 0.5f;

            // The value label is placed after the unit label, because its right edge hangs off the
            // unit label's left edge with a 7 px gap.
            unitLabel.Right = Width - spacing;
            unitLabel.Top = 20;

            valueLabel.Right = unitLabel.Left - 7;
            valueLabel.Top = 20;

            typeLabel.Left = spacing;
            typeLabel.Top = 17;

            nameLabel.Left = spacing + 2;
            nameLabel.Top = typeLabel.Bottom + 6;

            // The trainer and tire labels are positioned only when ShowTrainer is set. The tire
            // label is indented 18 px further than the trainer label.
            if (ShowTrainer)
            {
                classicTrainerLabel.Left = spacing + 2;
                classicTrainerLabel.Top = nameLabel.Bottom + 6;

                tireSizeLabel.Left = spacing + 20;
                tireSizeLabel.Top = classicTrainerLabel.Bottom + 3;
            }

            signalIcon.Left = 20;
            signalIcon.Bottom = Height - 20;

            // If the signal icon is showing, the status text follows it 15 px to the right. If
            // not, the text is right-aligned 20 px before the change button.
            if (signalIcon.isActiveAndEnabled)
            {
                connectionStatusLabel.Left = signalIcon.Right + 15;
            }
            else
            {
                connectionStatusLabel.Right = ChangeButton.Left - 20;
            }

            connectionStatusLabel.CenterY = signalIcon.CenterY;

            // This leaves the button 15 px from the right edge, 5 px closer than the 20 px margin
            // used elsewhere.
            ChangeButton.Right = Width - 20 + 5;
            ChangeButton.Bottom = Height - 20;
        }

        public override void SetValueUnits(string value, string units)
        {
            base.SetValueUnits(value, units);
            // A new value or unit can change the label widths that valueLabel's position depends
            // on, so a relayout is requested.
            NeedsLayoutChildren = true;
        }

        /// <summary>
        /// Replaces the base name handling entirely. Null is shown as empty text, and 416 is passed
        /// to TrimSize before a relayout is requested.
        /// </summary>
        public override void SetName(string value)
        {
            nameLabel.Text = value ?? string.Empty;
            nameLabel.TrimSize(416);
            NeedsLayoutChildren = true;
        }

        public override void SetSourceType(DeviceSourceType value)
        {
            base.SetSourceType(value);
            typeLabel.TrimSize(416);
        }

        public override void SetTrainerData(ClassicTrainerParameters classicTrainer, TireSize tireSize)
        {
            base.SetTrainerData(classicTrainer, tireSize);

            // The trainer and tire labels get separate TrimSize limits of 225 and 200.
            classicTrainerLabel.TrimSize(225);
            tireSizeLabel.TrimSize(200);

            NeedsLayoutChildren = true;
        }
    }
}
