/*
 * When a toggle bar text item is selected, the highlight targets the whole parent UIToggleBar with
 * square corners, and selects that bar's Selectable before every move.
 */
using PeldaRia.UI;
using UIToggleBar = PeldaRia.UI.ToggleBar.UIToggleBar;
using UIToggleBarItem = PeldaRia.UI.ToggleBar.UIToggleBarItem;
using UnityEngine;
using UnityEngine.UI;                           

namespace Sydenor.UI.Common.Navigation
{
    public class UINavigationContainerToggleBarTextItem : UINavigationContainerDefault
    {
        public override UIRect TargetUIItem()
        {
            // A null selection gives null. Otherwise the selected rect must be a UIToggleBarItem.
            var item = (UIToggleBarItem)GetNavigation().Selected?.Rect;
            return item != null ? item.GetComponentInParent<UIToggleBar>() : null;
        }

        public override bool BeforeContainerMove(Node node)
        {
            base.BeforeContainerMove(node);
            // Moves Unity's selection onto the bar's Selectable, which is looked up on the bar's
            // own GameObject.
            TargetUIItem().GetComponent<Selectable>().Select();
            return true;
        }

        protected override Vector4 GetCornerRadius(UIView item = null)
        {
            return Vector4.zero;
        }
    }
}
