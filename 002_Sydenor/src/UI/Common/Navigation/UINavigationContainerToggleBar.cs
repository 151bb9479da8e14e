/*
 * While this container is enabled, each Submit moves the toggle bar's selection to the next item,
 * wrapping back to the first.
 */
using UIToggleBar = PeldaRia.UI.ToggleBar.UIToggleBar;

namespace Sydenor.UI.Common.Navigation
{
    public class UINavigationContainerToggleBar : UINavigationContainerDefault
    {
        protected override void OnEnable()
        {
            base.OnEnable();
            InputController.Instance.Submit += Toggle;
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            InputController.Instance.Submit -= Toggle;
        }

        private void Toggle()
        {
            // A hard cast. The target must be a UIToggleBar.
            var toggleBar = (UIToggleBar)TargetUIItem();
            var selectedIndex = toggleBar.SelectedIndex;
            // For example, with ItemCount 3 and selected index 2, 3 > 3 is false, so item 0 is
            // switched on.
            toggleBar.GetItem(toggleBar.ItemCount > selectedIndex + 1 ? selectedIndex + 1 : 0).IsOn = true;
        }
    }
}
