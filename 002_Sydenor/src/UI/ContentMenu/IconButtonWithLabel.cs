/*
 * Combines a round icon button with a muted caption centred 12 units beneath it, and exposes the
 * inner button so it can be registered for navigation.
 */
using Sydenor.UI.Common.Buttons;
using Sydenor.UI.Common.Factories;
using Sydenor.UI.Common.Styles;
using PeldaRia.UI;
using UnityEngine;
using static Sydenor.UI.Common.Consts.Colors;

namespace Sydenor.UI.ContentMenu
{
    public class IconButtonWithLabel : UIRect
    {
        private const int Space = 12;
        private SimpleButton button;
        private UILabel label;

        protected override void Initialize()
        {
            base.Initialize();

            // The button starts with a fixed icon loaded from Resources, which Set later replaces.
            button = ButtonFactory.Design3.Create(transform, "button", ButtonStyles.Secondary.LargeRoundIcon, null, Resources.Load<Sprite>("Images/Design3/MainScreen/ContentMenu/icon-user-logout"));
            label = LabelFactory.Design3.Create(transform, "label", LabelStyles.Text20Bold, Design3.Text.Muted);
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            button.CenterX = Width * 0.5f;
            button.Top = 0;

            label.CenterX = button.CenterX;
            label.Top = button.Bottom + Space;
        }

        public UnityEngine.UI.Button ButtonComponent => button.ButtonComponent;

        public void Set(string text, Sprite icon, System.Action action)
        {
            button.Icon = icon;
            button.Action = action;
            button.SetPreferredSize();

            label.Text = text;
            label.TrimSize();

            NeedsLayoutChildren = true;
        }

        public void TrimWidth()
        {
            label.TrimWidth();
            // The composite is as wide as its wider child; for example, a 150-wide caption over a
            // 108-wide button gives 150.
            Width = Mathf.Max(label.Width, button.Width);
        }

        public void SetButtonName(string buttonName)
        {
            button.name = buttonName;
        }
    }
}
