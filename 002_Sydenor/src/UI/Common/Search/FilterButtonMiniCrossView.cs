/*
 * Adds a small close icon to a search filter button: the icon is created once at initialization
 * and, on each layout pass, is shown at 36 by 36 only while the button is selected.
 */
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Common.Search {
    public class FilterButtonMiniCrossView : SearchFilterButtonView {
        private UIImageView close;

        protected override void Initialize() {
            base.Initialize();
            close = UIRect.Create<UIImageView>(transform, "close");
            close.Image.Sprite = Resources.Load<Sprite>("Images/Design3/Filtering/icon-no-circle");
        }

        protected override void LayoutChildren() {
            base.LayoutChildren();
            close.Active = Selected;
            if (Selected) {
                close.Width = 36f;
                close.Height = 36f;
                close.Top = 0;
                close.Right = Width + 5f;
            }
        }
    }
}
