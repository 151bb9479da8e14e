/*
 * Fills a tile-attribute template. It loads the sprite at iconPath from Resources as the Icon
 * background and writes the text into the Value label. The label uses the given colour, or the
 * default design text colour when none is passed.
 */
using Sydenor.UI.Common.Consts;
using Sydenor.UI.UIToolkit.Common.Elements.Utils;
using UnityEngine;
using UnityEngine.UIElements;

namespace Sydenor.UI.UIToolkit.Common.Elements.Tiles
{
    public class TileAttribute : UitkTemplateScript
    {
        public TileAttribute(
            VisualElement root, 
            string text, string iconPath, 
            Color? textColor = null)
            : base(root)
        {
            textColor ??= Colors.Design3.Text.Default;
            
            var icon = root.AssertQ("Icon");
            var label = root.AssertQ<Label>("Value");
            
            icon.style.backgroundImage = new StyleBackground(Resources.Load<Sprite>(iconPath));
            label.text = text;
            label.style.color = textColor.Value;
        }
    }
}
