/*
 * Dropdown highlight that, when sub-items are initialised, adds each item's toggle to the
 * navigation as a legacy-mode node.
 */
using UIDropdown = PeldaRia.UI.Dropdown.UIDropdown;

namespace Sydenor.UI.Common.Navigation
{
    public class UINavigationContainerDropdown : UINavigationContainerDefault
    {
        public override void InitSubItems(Node node)
        {
            // A hard cast. The node's rect must be a UIDropdown.
            var dropdown = (UIDropdown)node.Rect;

            for (var i = 0; i < dropdown.ItemCount; i++)
            {
                var navigation = GetNavigation();
                navigation.Add(
                    dropdown.GetItem(i).ToggleComponent,
                    null,
                    false,
                    null,
                    Node.ModePresetLegacy);
            }
        }
    }
}
