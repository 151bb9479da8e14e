using Sydenor.UI.UIToolkit.Common.Elements.Utils;
using UnityEngine.UIElements;

namespace Sydenor.UI.Sys.Debug.DebugBar
{
    /// <summary>
    /// The debug bar's garage panel; its template is not part of the project, so it holds only its close button.
    /// </summary>
    public class DebugBarGarage : UitkTemplateScript
    {
        public DebugBarGarage(VisualElement root) : base(root)
        {
            root.AssertQ<Button>("CloseButton").clicked += root.RemoveFromHierarchy;
        }
    }

    /// <summary>
    /// The debug bar's graphics quality panel; its template is not part of the project, so it holds only its close
    /// button.
    /// </summary>
    public class DebugBarQuality : UitkTemplateScript
    {
        public DebugBarQuality(VisualElement root) : base(root)
        {
            root.AssertQ<Button>("CloseButton").clicked += root.RemoveFromHierarchy;
        }
    }
}
