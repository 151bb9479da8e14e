/*
 * Dropdown item highlight: it shrinks by 2 instead of expanding and always uses a radius of 10 on
 * every corner.
 */
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Common.Navigation
{
    public class UINavigationContainerDropdownItem : UINavigationContainerDefault
    {
        protected override float Expansion { get; } = -2f;

        protected override Vector4 GetCornerRadius(UIView item = null)
        {
            return Vector4.one * 10;
        }
    }
}
