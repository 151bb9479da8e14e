/*
 * Simple button with an extra 48x48 new-window icon in the inactive icon color. The icon is loaded
 * from Resources when the button initializes. Layout centers it vertically and places its right
 * edge 40 units inside the button's right edge.
 */
using Sydenor.UI.Common.Buttons;
using Sydenor.UI.Common.Consts;
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.ContentMenu.Buttons
{
    public class RedirectMenuButton : SimpleButton
    {
        private UIImage redirectIcon;
        
        protected override void Initialize()
        {
            base.Initialize();

            redirectIcon = UIView.Create<UIImage>(transform, "redirectIcon");
            redirectIcon.Sprite = Resources.Load<Sprite>("Images/Design3/MainScreen/ContentMenu/icon-new-window");
            redirectIcon.Color = Colors.Design3.Icon.Inactive;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            redirectIcon.Size = new Vector2(48, 48);
            redirectIcon.CenterY = Height / 2;
            redirectIcon.Right = Width - 40;
        }
    }
}
