using UnityEngine.UIElements;

namespace Sydenor.UI.UIToolkit.Common.Elements
{
    /// <summary>
    /// Pressed look for elements clicked through the click manipulators.
    /// </summary>
    public static class ButtonExtensions
    {
        public const string PressedClassName = "pressed";

        public static void SetPseudoStateActive(this VisualElement element, bool active) =>
            element?.EnableInClassList(PressedClassName, active);
    }
}
