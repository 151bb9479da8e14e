/*
 * Wraps a template holding one Button, labels it with the action title in upper case and an icon
 * built from a sprite, and exposes the button so callers can attach handlers.
 */
using Sydenor.UI.UIToolkit.Common.Elements.Utils;
using UnityEngine;
using UnityEngine.UIElements;

namespace Sydenor.UI.UIToolkit.Detail.Collection
{
    public class CollectionControlButton : UitkTemplateScript
    {
        private readonly Button controlButton;
        private readonly VisualElement root;

        public Button ControlButton => controlButton;

        public CollectionControlButton(VisualElement root, string actionTitle, Sprite buttonIcon) : base(root)
        {
            controlButton = root.AssertQ<Button>("Button");
            // ToUpper follows the current culture, so the casing depends on the running locale.
            controlButton.text = actionTitle.ToUpper();
            controlButton.iconImage = Background.FromSprite(buttonIcon);
        }
    }
}
