using PeldaRia.UI;
using Sydenor.UI.Common.Factories;
using Sydenor.UI.Common;
using System;
using UnityEngine;
using UnityEngine.UI;
using Sydenor.UI.Common.Consts;
using Sydenor.UI.Common.Labels;

namespace Sydenor.UI.Event.StartList
{
    /// <summary>
    /// Pill-shaped text or icon button used for the start list's sort field and sort direction
    /// choices.
    /// </summary>
    public class FilterButton : UIButton
    {
        protected override void Initialize()
        {
            base.Initialize();

            this.BackgroundColor = Colors.Clear;

            LabelFactory.SetStyle(Label, 19, FontTypeFace.Proportional);

            this.AddComponent<MouseOverPointer>();


            // Phones get a smaller label font than the default 19.
            if (global::PeldaRia.UI.Util.Platform.IsPhone)
            {
                this.Label.FontSize = 16;
            }

            SetSelected(false);
        }

        /// <summary>
        /// A label that fits within targetWidth shrinks to its text; a longer one is clamped to
        /// targetWidth by 23 and auto-sized so it still fits.
        /// </summary>
        public void SetLabel(string label, float targetWidth = 72)
        {
            Label.Text = label;

            
            var labelSize = Label.GetTrimmedSize();
            if(labelSize.x <= targetWidth)
            {
                Label.TrimSize();

                return;
            }

            Label.Size = new Vector2(targetWidth, 23);

            Label.EnableAutoSizing = true;
            Label.VerticalOverflow = VerticalWrapMode.Truncate;
            Label.HorizontalOverflow = HorizontalWrapMode.Wrap;
        }

        public void SetSelected(bool selected)
        {
            // Label and icon share the tint, so icon-only buttons also show the selected state.
            Label.Color = selected ? Colors.Yellow : Colors.White;
            Image.Color = selected ? Colors.Yellow : Colors.White;
        }
        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            // Half the shorter side gives fully rounded ends, e.g. 20 high gives a radius of 10.
            CornerRadius = Vector4.one * Math.Min(Width, Height) * 0.5f;
        }
    }
}
