/*
 * A fixed 144 by 108 tile that shows one value above its unit, centred horizontally. It starts
 * hidden and becomes visible only when Set receives both a non-empty value and a non-empty unit.
 */
using Sydenor.UI.Common.Consts;
using Sydenor.UI.Common.Factories;
using Sydenor.UI.Common.Styles;
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Device
{
    public class ValueView : UIView
    {
        private const int ViewWidth = 144;
        private const int ViewHeight = 108;
        /// <summary>
        /// Vertical padding: the value label starts 16 px from the top and the unit label ends 16
        /// px from the bottom, which leaves 108 - 16 - 48 - 24 - 16 = 4 px between them.
        /// </summary>
        private const int Inset = 16;

        private UILabel valueLabel;
        private UILabel unitLabel;

        protected override void Initialize()
        {
            base.Initialize();

            Height = ViewHeight;
            Width = ViewWidth;
            BackgroundColor = Colors.Design3.Background.Inset;

            valueLabel = LabelFactory.Design3.Create(transform, "valueLabel", LabelStyles.Text40ExtraBold, Colors.Design3.Text.Default);
            valueLabel.Width = Width;
            valueLabel.Height = 48;
            valueLabel.Alignment = TextAnchor.MiddleCenter;

            unitLabel = LabelFactory.Design3.Create(transform, "unitLabel", LabelStyles.Text20Bold, Colors.Design3.Text.Default);
            unitLabel.Width = Width;
            unitLabel.Height = 24;
            unitLabel.Alignment = TextAnchor.MiddleCenter;
            
            Hidden = true;
        }

        public void Set(string value, string unit)
        {
            // For example, Set("N/A", "W") shows the tile, while Set(null, null) or a missing unit
            // hides it; the labels take the new text either way.
            Hidden = string.IsNullOrEmpty(value) || string.IsNullOrEmpty(unit);
            valueLabel.Text = value;
            unitLabel.Text = unit;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            valueLabel.CenterX = Width / 2;
            valueLabel.Top = Inset;

            unitLabel.CenterX = Width / 2;
            unitLabel.Bottom = Height - Inset;
        }
    }
}
