/*
 * Fills a cloned attribute template by loading the sprite at iconPath from Resources as the icon
 * background, then setting the value label's text and color.
 */
using Sydenor.UI.Common.Consts;
using Sydenor.UI.UIToolkit.Common.Elements.Utils;
using UnityEngine;
using UnityEngine.UIElements;

namespace Sydenor.UI.UIToolkit.Common.Elements.Tiles.Parts
{
    public class Attribute : UitkTemplateScript
    {
        public Attribute(VisualElement root, string text, string iconPath, Color? textColor = null) : base(root)
        {
            // Without an explicit color, the label uses the default design text color.
            textColor ??= Colors.Design3.Text.Default;

            var icon = root.AssertQ("Icon");
            var valueLabel = root.AssertQ<Label>("Value");

            icon.style.backgroundImage = new StyleBackground(Resources.Load<Sprite>(iconPath));
            valueLabel.text = text;
            valueLabel.style.color = textColor.Value;
        }
    }
}
