/*
 * Toggles the display of a target element each time the data attribution link is clicked. Both
 * parts are optional: with no link found, no handler is registered, and with a null target a click
 * does nothing.
 */
using Sydenor.UI.UIToolkit.Common.Elements.Utils;
using Sydenor.UI.UIToolkit.Training.Customization;
using UnityEngine.UIElements;

namespace Sydenor.UI.UIToolkit.Training.CesiumCredits
{
    public class CesiumCreditsWidget : UitkTemplateScript, ITrainingScreenWidget
    {
        private readonly VisualElement dataAttributionLink;
        private readonly VisualElement targetWidget;

        public CesiumCreditsWidget(VisualElement root, VisualElement target) : base(root)
        {
            dataAttributionLink = root.Q<VisualElement>("DataAttributionLink");
            targetWidget = target;
            dataAttributionLink?.RegisterCallback<ClickEvent>(OnDataAttributionClicked);
        }

        private void OnDataAttributionClicked(ClickEvent ev)
        {
            if (targetWidget == null)
            {
                return;
            }

            targetWidget.SetDisplay(!targetWidget.GetDisplay());
        }
    }
}
