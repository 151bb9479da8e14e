/*
 * A two-line attribute: the first line is either a small icon or an uppercase title, and a value
 * text sits below it. Each Set overload chooses which first-line element is visible. TrimSize then
 * sets the view's width to the wider of the visible first line and the value, and LayoutChildren
 * stacks the elements from the top-left.
 */
using Sydenor.UI.Common.Consts;
using Sydenor.UI.Common.Factories;
using Sydenor.UI.Common.Styles;
using PeldaRia.UI;
using UnityEngine;
using Colors = Sydenor.UI.Common.Consts.Colors;

namespace Sydenor.UI.Common.Content.ContainerViews.DetailPage.Widgets
{
    public class SubtitleAttributeView : UIView
    {
        private const float Spacing = 5;
        private const float IconSize = 24;

        private const float DefaultHeight = 60;
        private const float TitleHeight = 24;

        private UIImage icon;
        private UILabel title;
        private UILabel text;

        protected override void Initialize()
        {
            base.Initialize();

            Height = DefaultHeight;

            title = LabelFactory.Design3.Create(transform, "title", LabelStyles.Uppercase16Bold, Colors.Design3.Text.Muted);
            // Both labels truncate their text instead of overflowing when space runs short.
            title.OverflowMode = TMPro.TextOverflowModes.Truncate;

            text = LabelFactory.Design3.Create(transform, "text", LabelStyles.Text24Bold, Colors.Design3.Text.Muted);
            text.OverflowMode = TMPro.TextOverflowModes.Truncate;

            icon = UIRect.Create<UIImage>(transform);
            icon.Size = new Vector2(IconSize, IconSize);
            icon.name = "icon";
            
            NeedsLayoutChildren = true;
        }
        
        /// <summary>
        /// Icon mode hides the title. Its previous text stays but does not count toward the width.
        /// </summary>
        public void Set(Sprite sprite, string valueText)
        {
            icon.Sprite = sprite;
            text.Text = valueText;

            icon.Hidden = false;
            title.Hidden = true;
            
            TrimSize();            
            NeedsLayoutChildren = true;
        }

        /// <summary>
        /// Title mode hides the icon. The title's fixed height of 24 decides where the value text
        /// starts.
        /// </summary>
        public void Set(string titleText, string valueText)
        {
            title.Text = titleText;
            text.Text = valueText;
            

            icon.Hidden = true;
            title.Hidden = false;
            
            TrimSize();
            NeedsLayoutChildren = true;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            icon.Left = 0;
            icon.Top = 0;
            
            title.Left = 0;
            title.Top = 0;
            
            text.Left = 0;
            // The value starts 5 below whichever first-line element is visible. With either the
            // 24-high title or the 24 icon, it starts at 29.
            text.Top = (icon.Hidden ? title.Bottom : icon.Bottom) + Spacing;
        }

        private void TrimSize()
        {
            title.TrimSize();
            text.TrimSize();
            
            title.Height = TitleHeight;

            // Example: a 24 icon and a 90-wide value give a width of 90, while a 150-wide title
            // with the same value gives 150. Height stays at the default of 60.
            Width = Mathf.Max(icon.Hidden ? title.Width : icon.Width, text.Width);

            NeedsLayoutChildren = true;
        }
    }
}
