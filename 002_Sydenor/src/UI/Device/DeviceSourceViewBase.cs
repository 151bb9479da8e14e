/*
 * Draws one device-source tile: a value and unit, an icon, type and name labels, a connection
 * status row and a change button. There are two layouts. A big tile is used for the cycling power
 * and speed-to-power types: the value sits above the icon, the text starts at a fixed column and
 * the status row runs along the bottom. A compact tile stacks value and icon in a centred column,
 * places the text to the right of the icon and centres the signal and button vertically. The
 * setters only change content and set NeedsLayoutChildren, and LayoutChildren then recomputes
 * every position. Pressing the change button reports the tile's Type to ChangeDeviceAction.
 */
using PeldaRia.Utils;
using PeldaRia.UI;
using PeldaRia.Utils.Threading;

using Sydenor.UI.Common.Consts;
using Sydenor.UI.Common.Factories;
using Sydenor.UI.Common.Styles;
using Sydenor.UI.Common.Buttons;

using Sydenor.Backend.Device;



using Sydenor.Backend.Translation;


using System;
using UnityEngine;

namespace Sydenor.UI.Device
{
	public class DeviceSourceViewBase : BaseDeviceView
	{
        protected const int ValueWidth = 160;
        protected const int ValueHeight = 34;

        protected const int NameWidth = 416;


        protected UILabel valueLabel;

        protected UILabel unitLabel;



        /// <summary>
        /// Derived from Type on every read, so a SetSourceType call switches the icon size, the
        /// label style and the layout together.
        /// </summary>
        private bool BigTile => Type == DeviceSourceType.CyclingPower || Type == DeviceSourceType.CyclingSpeedToPower;

        /// <summary>
        /// Only the setter is public; the button handler calls the action with the tile's current
        /// Type.
        /// </summary>
        public Action<DeviceSourceType> ChangeDeviceAction { private get; set; }

        public SimpleButton ChangeButton { get; private set; }

		protected override void Initialize()
		{
			base.Initialize();
            
            typeLabel.Height = 38;

            typeLabel.Width = NameWidth;
            nameLabel.Width = NameWidth;
            
            valueLabel = LabelFactory.Design3.Create(transform, "valueLabel", LabelStyles.Text28Bold, Colors.Design3.Text.Default);
            valueLabel.Width = 80;
            valueLabel.Height = ValueHeight;
            valueLabel.Alignment = TextAnchor.MiddleRight;
            
            unitLabel = LabelFactory.Design3.Create(transform, "unitLabel", LabelStyles.Text28Bold, Colors.Design3.Text.Default);
            unitLabel.Width = 80;
            unitLabel.Height = ValueHeight;
            unitLabel.Alignment = TextAnchor.MiddleLeft;

            ChangeButton = ButtonFactory.Design3.Create(transform, "ChangeButton", ButtonStyles.Secondary.Large, null, null, true, () =>
            {
                ChangeDeviceAction?.Invoke(Type);
            });
            // The button stays hidden until SetConnectButton receives non-empty text.
            ChangeButton.Hidden = true;
        }

		protected override void LayoutChildren()
        {
            base.LayoutChildren();

			typeLabel.TrimSize(typeLabel.Width);
            nameLabel.TrimSize(nameLabel.Width);

            iconImage.Left = BigTile ? 72 : 50;

			// Value and unit meet at the icon's centre line with a 4-unit gap; the big-tile branch
			// widens the gap to 6.
			valueLabel.Right = iconImage.CenterX - 2;
			unitLabel.Left = iconImage.CenterX + 2;

            //Big Tile
            if (BigTile)
			{
                iconImage.Top = 107;

                valueLabel.Right = iconImage.CenterX - 3;
                // On a big tile the value row ends 16 units above the icon, whose top is fixed at
                // 107, so the value bottom is at 91.
                valueLabel.Bottom = iconImage.Top - 16;

                unitLabel.Left = iconImage.CenterX + 3;
                unitLabel.Top = valueLabel.Top;

                // The text column starts at 20+72+24+72+24 = 212 units.
                typeLabel.Left = 20 + 72 + 24 + 72 + 24;

                // With no device name, the type label lines up with the icon's centre; otherwise
                // it starts at 77 and the name follows 16 below.
                if (nameLabel.Text.IsNullOrEmpty())
                {
                    typeLabel.CenterY = iconImage.CenterY;
                }
                else
                {
                    typeLabel.Top = 77;
                }

                nameLabel.Left = 20 + 72 + 24 + 72 + 24;
                nameLabel.Top = typeLabel.Bottom + 16;
            }
            else
			{
                // The value row, an 8-unit gap and the icon are centred as one block; with Height
                // 200, value 34 and icon 56, y is 98, t is 51 and the icon top is 93.
                float y = valueLabel.Height + iconImage.Height + 8;
                float t = (Height - y) / 2;
                valueLabel.Top = t;



                
                unitLabel.CenterY = valueLabel.CenterY;

                // With no value shown, the icon alone is centred vertically instead of sitting
                // under the empty row.
                if (valueLabel.Text.IsNullOrEmpty())
				{
                    iconImage.CenterY = Height * 0.5f;
                }
                else
				{
                    iconImage.Top = valueLabel.Bottom + 8;
                }

                typeLabel.Left = iconImage.Right + 50;
                nameLabel.Left = iconImage.Right + 50;
                
                if (virtualShiftingIcon.Hidden)
				{
                    if (nameLabel.Text.IsNullOrEmpty())
                    {
                        typeLabel.CenterY = Height * 0.5f;
                    }
                    else
                    {
                        // Type and name split around the middle line, with a 4-unit gap on each
                        // side.
                        float ty = Height * 0.5f;

                        typeLabel.Bottom = ty - 4;
                        nameLabel.Top = ty + 4;

                    }
                }
                else
				{
                    // The virtual shifting row is aligned with the name column, and its label sits
                    // 12 units right of its icon.
                    virtualShiftingIcon.Left = nameLabel.Left;
                    virtualShiftingLabel.Left = virtualShiftingIcon.Right + 12;

                    if (nameLabel.Text.IsNullOrEmpty())
                    {
                        float ty = Height * 0.5f;

                        typeLabel.Bottom = ty - 8;
                        virtualShiftingIcon.Top = ty + 8;

                        virtualShiftingLabel.CenterY = virtualShiftingIcon.CenterY;
                    }
                    else
                    {
                        // The name is centred, the type sits 8 above it and the shifting row 8
                        // below, so the three rows form a stack around the middle.
                        nameLabel.CenterY = Height * 0.5f;

                        typeLabel.Bottom = nameLabel.Top - 8;
                        virtualShiftingIcon.Top = nameLabel.Bottom + 8;

                        virtualShiftingLabel.CenterY = virtualShiftingIcon.CenterY;
                    }
                }
            }

            // The trainer labels sit at x 232 under the name, each 16 units below the row above
            // it.
            if (ShowTrainer)
			{
                classicTrainerLabel.Left = 232f;
                classicTrainerLabel.Top = nameLabel.Bottom + 16f;

                tireSizeLabel.Left = 232f;
                tireSizeLabel.Top = classicTrainerLabel.Bottom + 16f;
            }

            ChangeButton.Right = Width - 32;

            if (BigTile)
			{
                // On a big tile, the button sits 24 units above the bottom edge and the signal
                // icon at x 32 shares its centre line.
                ChangeButton.Bottom = Height - 24;

                signalIcon.Left = 32;
                signalIcon.CenterY = ChangeButton.CenterY;

                // An inactive signal icon gives its place to the status label, which then starts
                // at 32.
                if (signalIcon.isActiveAndEnabled)
				{
                    connectionStatusLabel.Left = signalIcon.Right + 16;
                }
                else
				{
                    connectionStatusLabel.Left = 32;
                }
            }
            else
			{
                // The signal icon, a 16-unit gap and the button are centred as one block; with
                // Height 200, button 56 and icon 24, tt is 96 and the icon top is 52.
                float tt = ChangeButton.Height + signalIcon.Height + 16;
                float by = (Height - tt) / 2;

                signalIcon.Top = by;
                ChangeButton.Top = signalIcon.Bottom + 16;

                if (signalIcon.isActiveAndEnabled)
                {
                    // cw is the total width of icon, gap and label, so starting at
                    // ChangeButton.CenterX - cw/2 centres the pair over the button.
                    float cw = connectionStatusLabel.Width + signalIcon.Width + 16;
                    signalIcon.Left = ChangeButton.CenterX - cw / 2;
                    connectionStatusLabel.Left = signalIcon.Right + 16;
                }
                else
				{
                    connectionStatusLabel.CenterX = ChangeButton.CenterX;
                }
            }
            // Runs after both branches, so the status label always shares the signal icon's
            // vertical centre.
            connectionStatusLabel.CenterY = signalIcon.CenterY;
        }

		public override void Clear()
		{
			base.Clear();

            // Clearing empties value and unit and shows the change button again with the "Add"
            // text.
            SetValueUnits(null, null);

            SetConnectButton(I18n.Get("AddButton"));

        }

		public override void SetConnectionStatus(DeviceConnectionStatus? value)
		{
            base.SetConnectionStatus(value);

            // Only Connected gets the subtle background and default text colour; Connecting,
            // Disconnected, null and any other value fall through to the canvas background and
            // subtle text.
            switch (value)
            {
                case DeviceConnectionStatus.Connecting: break;
                case DeviceConnectionStatus.Disconnected: break;
                case DeviceConnectionStatus.Connected:
                    BackgroundColor = Colors.Design3.Background.Subtle;
                    typeLabel.Color = Colors.Design3.Text.Default;
                    return;
            }

            BackgroundColor = Colors.Design3.Background.Canvas;
            typeLabel.Color = Colors.Design3.Text.Subtle;
        }

        public void SetValueUnits(string[] valueUnit)
        {
            // A null array clears both labels; a non-null array must hold at least two entries,
            // the value first and then the unit.
            SetValueUnits(valueUnit?[0], valueUnit?[1]);
        }

        public virtual void SetValueUnits(string value, string units)
		{
            valueLabel.Text = value ?? "";
            // Units are upper-cased, and null becomes an empty string so that the layout's
            // IsNullOrEmpty checks treat it as absent.
            unitLabel.Text = units?.ToUpper() ?? "";
            NeedsLayoutChildren = true;
        }

		public void SetConnectButton(string value)
		{
            // Null or empty text hides the button; otherwise the label is trimmed and the button
            // resized to fit the new text.
            if (value.IsNullOrEmpty())
			{
                ChangeButton.Hidden = true;
				return;
			}
            
            ChangeButton.Hidden = false;
            ChangeButton.Text = value;

            ChangeButton.Label.TrimSize();
            ChangeButton.SetPreferredSize();
            ChangeButton.NeedsLayoutChildren = true;
        }

		public override void SetSourceType(DeviceSourceType value)
		{
			base.SetSourceType(value);

            // Big tiles use an 80-unit icon and compact tiles a 56-unit icon; compact tiles also
            // switch both labels to the 20-point bold style.
            iconImage.Size = BigTile ? new Vector2(80, 80) : new Vector2(56, 56);

            if (!BigTile)
			{
                LabelFactory.Design3.Style(valueLabel, LabelStyles.Text20Bold.With(alignment: TextAnchor.MiddleRight), Colors.Design3.Text.Default);
                LabelFactory.Design3.Style(unitLabel, LabelStyles.Text20Bold, Colors.Design3.Text.Default);
            }

			NeedsLayoutChildren = true;
        }

	}
}
