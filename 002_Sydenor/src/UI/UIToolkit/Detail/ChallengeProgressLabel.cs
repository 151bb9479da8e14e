using Sydenor.UI.UIToolkit.Common.Elements.Utils;
using UnityEngine.UIElements;

namespace Sydenor.UI.UIToolkit.Detail
{
    /// <summary>
    /// One progress figure of a challenge header: the completed value, then the total with its
    /// unit, and an optional icon.
    /// </summary>
    public class ChallengeProgressLabel : UitkTemplateScript
    {
        public ChallengeProgressLabel(VisualElement root, string completed, string total, bool showIcon, float marginRight)
            : base(root)
        {
            root.AssertQ<Label>("Completed").text = completed;
            root.AssertQ<Label>("Total").text = total;
            root.AssertQ("Icon").SetDisplay(showIcon);
            root.style.marginRight = marginRight;
        }
    }
}
