/*
 * Pill-style row with a wrapped, muted info label on the left and a caller-supplied UI element on
 * the right. It derives from SimpleButton, but its button component is destroyed in Initialize, so
 * navigation targets the embedded element or CustomSelectables. SetContent reparents the element,
 * lays it out, sizes the label to at most 320 wide and then recomputes the row size from both.
 */
using System.Collections.Generic;
using PeldaRia.UI;
using UnityEngine;
using UnityEngine.UI;
using Sydenor.UI.Common.Buttons;
using Sydenor.UI.Common.Consts;
using Sydenor.UI.Common.Factories;

namespace Sydenor.UI.Common
{
    public class InfoExpandedOutline : SimpleButton
    {
        private const float MaxLabelWidth = 320f;
        private const float Space = 40f;
        private const float RightInset = 16f;
        private const float LeftInset = 40f;
        /// <summary>
        /// When set, replaces the embedded element's own Selectable as the navigation target.
        /// </summary>
        public List<Selectable> CustomSelectables { get; set; }
        
        private UILabel infoLabel;
        private UIRect rect;
        
        protected override void Initialize()
        {
            base.Initialize();
            BackgroundColor = Colors.Design3.Background.Canvas;
            infoLabel = LabelFactory.Design3.Create(transform, nameof(infoLabel), Styles.LabelStyles.Text20Bold, Colors.Design3.Text.Muted);
            infoLabel.EnableWordWrapping = true;
            infoLabel.OverflowMode = TMPro.TextOverflowModes.Ellipsis;
            // With the button component removed, the row itself is not clickable.
            ButtonComponent.Destroy();
        }

        public override void SetPreferredSize()
        {
            // Example: a 200-wide label gives 200 + 16 + 40 = 256. An embedded element 120 wide
            // adds 120 + 40, for 416 in total, and the height becomes that element's height plus
            // 32.
            Width = infoLabel.Width + RightInset + LeftInset;
            if (rect != null)
            {
                Width += rect.Width + Space;
                Height = rect.Height + 32f;
                SetCornerRadius(float.MaxValue);
            }

            NeedsLayoutChildren = true;
        }

        public IEnumerable<Selectable> SelectableComponent()
        {
            // Without CustomSelectables this reads rect, which is only set by SetContent.
            return CustomSelectables ?? (new List<Selectable> { rect.GetComponent<Selectable>() });
        }

        public void SetContent(string info, UIRect component)
        {
            rect = component;
            rect.Parent = transform;
            // The embedded element is laid out first, so its Width and Height are current when
            // SetPreferredSize measures them.
            rect.LayoutChildrenIfNeeded();
            
            infoLabel.Text = info;
            infoLabel.TrimSize(MaxLabelWidth);
            
            SetPreferredSize();
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            if (rect != null)
            {
                rect.Right = Width - RightInset;
                rect.CenterY = Height * 0.5f;
            }

            // The label is 32 shorter than the row, leaving 16 above and 16 below once it is
            // centred.
            infoLabel.Height = Height - 32f;
            infoLabel.Left = LeftInset;
            infoLabel.CenterY = Height * 0.5f;
        }
    }
}
