/*
 * Renders a small tag with an optional resource icon and optional uppercase text on a coloured
 * background. EarlySet stores the icon path, text and colours, and Set updates the text and any
 * colours it is given. TrimWidth sizes the tag to its content. LayoutChildren places the icon and
 * label from the left inset and hides whichever is missing. HasIcon and HasText come from the
 * stored strings, not from the child views.
 */
using Sydenor.UI.Common.Consts;
using Sydenor.UI.Common.Factories;
using Sydenor.UI.Common.Styles;
using PeldaRia.UI;
using TMPro;
using UnityEngine;

namespace Sydenor.UI.Common.Tiles.Widgets
{
    public class TileTagView : UIView
    {
        private UIImage icon;
        private UILabel label;
        private string iconPath;
        private string text;

        public float HorizontalInset { get; set; } = 8f;
        public float Space { get; set; } = 4f;
        public float IconSize { get; set; } = 16f;
        /// <summary>
        /// Derived from the last text passed to EarlySet or Set.
        /// </summary>
        public bool HasText => !string.IsNullOrEmpty(text);
        public bool HasIcon => !string.IsNullOrEmpty(iconPath);

        protected override void Initialize()
        {
            base.Initialize();
            icon = UIRect.Create<UIImage>(transform);
            icon.name = nameof(icon);
            
            label = LabelFactory.Design3.Create(transform, nameof(label), 
                LabelStyles.Text16Bold, Colors.Design3.Text.Default);
            label.FontStyle = FontStyles.UpperCase;
            label.name = nameof(label);
            
            NeedsLayoutChildren = true;
        }

        public void EarlySet(string iconPath,
            string text,
            Color backgroundColor,
            Color? textColor = null,
            Color? iconColor = null)
        {
            BackgroundColor = backgroundColor;
            this.iconPath = iconPath;
            this.text = text;
            label.Color = textColor ?? Colors.Design3.Text.Default;
            label.Text = text;
            // The sprite is loaded from Resources only when a path is given. Unlike Set, EarlySet
            // does not request a layout.
            if (HasIcon)
            {
                icon.Sprite = Resources.Load<Sprite>(iconPath);
                icon.Color = iconColor ?? Colors.Design3.Icon.Active;
            }
        }

        public void Set(string text,
            Color? backgroundColor = null,
            Color? textColor = null,
            Color? iconColor = null)
        {
            this.text = text;
            label.Text = text;
            
            // Null colour arguments keep the current colours, so Set can change just the text
            // after EarlySet.
            if (backgroundColor != null)
            {
                BackgroundColor = (Color) backgroundColor;
            }
            if (textColor != null)
            {
                label.Color = (Color) textColor;
            }
            if (iconColor != null)
            {
                icon.Color = (Color) iconColor;
            }
            
            NeedsLayoutChildren = true;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            // Children are placed from the left inset: the icon first, a Space gap only when both
            // exist, then the label, each centred vertically.
            var relativePosition = HorizontalInset;
            if (HasIcon)
            {
                icon.Hidden = false;
                icon.Size = new Vector2(IconSize, IconSize);
                icon.Left = HorizontalInset;
                icon.CenterY = Height / 2;
                relativePosition += IconSize;
            }
            else
            {
                icon.Hidden = true;
            }

            if (HasText)
            {
                if (HasIcon)
                {
                    relativePosition += Space;
                }

                label.Hidden = false;
                label.TrimSize();
                label.CenterY = Height / 2;
                label.Left = relativePosition;
            }
            else
            {
                label.Hidden = true;
            }
        }

        public void TrimWidth()
        {
            // Repeats the horizontal walk of LayoutChildren to measure the content. E.g. inset 8,
            // icon 16, space 4 and a 40-wide label give 8+16+4+40+8 = 76.
            var relativePosition = HorizontalInset;
            if (HasIcon)
            {
                relativePosition += IconSize;
            }

            if (HasText)
            {
                if (HasIcon)
                {
                    relativePosition += Space;
                }

                label.Hidden = false;
                label.TrimSize();
                relativePosition += label.Size.x;
            }

            var outW = relativePosition + HorizontalInset;
            // An icon-only tag becomes square at its height, and HorizontalInset is rewritten to
            // centre the icon. E.g. Height 28 and IconSize 16 give an inset of 6, which stays in
            // effect for later layouts and TrimWidth calls.
            if (HasIcon && !HasText)
            {
                outW = Height;
                HorizontalInset = (outW - IconSize) / 2;
            }

            Width = outW;
            NeedsLayoutChildren = true;
        }
    }
}
