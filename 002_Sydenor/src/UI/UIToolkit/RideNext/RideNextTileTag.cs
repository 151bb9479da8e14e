/*
 * Fills a ride-next tile tag with a background, upper-cased label text and an optional tinted
 * icon. Any colour left null takes its default from the design palette. The icon shows only when
 * iconPath loads a sprite and the label only when the text is non-empty. The spacer shows only
 * when both are visible, so a tag with just one of them has no stray gap.
 */
using Sydenor.UI.Common.Consts;
using Sydenor.UI.UIToolkit.Common.Elements.Utils;
using UnityEngine;
using UnityEngine.UIElements;

namespace Sydenor.UI.UIToolkit.RideNext
{
    public class RideNextTileTag : UitkTemplateScript
    {
        public RideNextTileTag(
            VisualElement root, string text, 
            Color? backgroundColor = null, Color? textColor = null, string iconPath = null, Color? iconColor = null)
            : base(root)
        {
            backgroundColor ??= Colors.Design3.Background.Canvas;
            textColor ??= Colors.Design3.Text.Default;
            iconColor ??= Colors.Design3.Icon.Active;

            var tagBackground = root.AssertQ("TagBackground");
            var icon = root.AssertQ("Icon");
            var label = root.AssertQ<Label>("Label");
            var spacer = root.AssertQ("Spacer");
            
            var spriteIcon = !string.IsNullOrEmpty(iconPath)
                ? Resources.Load<Sprite>(iconPath)
                : null;
            
            // A non-empty path that loads nothing also hides the icon, since Resources.Load
            // returns null for a missing asset.
            var isIconVisible = spriteIcon != null;
            var isLabelVisible = !string.IsNullOrEmpty(text);
            
            // Upper-casing is culture-invariant, so the tag text does not depend on the user's
            // locale casing rules.
            var labelText = isLabelVisible
                ? text.ToUpperInvariant()
                : null;
            
            icon.SetDisplay(isIconVisible);
            label.SetDisplay(isLabelVisible);
            spacer.SetDisplay(isIconVisible && isLabelVisible);
            
            tagBackground.style.backgroundColor = backgroundColor.Value;
            label.text = labelText;
            label.style.color = textColor.Value;
            icon.style.backgroundImage = new StyleBackground(spriteIcon);
            icon.style.unityBackgroundImageTintColor = iconColor.Value;
        }
    }
}
