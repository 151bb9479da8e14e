/*
 * Builds a row of clickable color dots from a part's available hex colors and reports the chosen
 * color with that part through SelectedColorChanged; each Set call replaces the previous dots, and
 * clicks carry the part from the latest non-null Set.
 */
using System;
using System.Linq;
using Sydenor.Backend.Avatar.Model;
using Sydenor.Backend.Utils;
using Sydenor.UI.UIToolkit.Common.Elements;
using Sydenor.UI.UIToolkit.Common.Elements.Utils;
using UnityEngine;
using UnityEngine.UIElements;

namespace Sydenor.UI.UIToolkit.Garage.Avatar
{
    public class ColorPicker : UitkTemplateScript
    {
        private readonly VisualElement container;
        public Action<AvatarPartItem, Color> SelectedColorChanged;

        private AvatarPartItem currentPart;

        public ColorPicker(VisualElement root) : base(root)
        {
            container = root.AssertQ<VisualElement>("Container");
            container.Clear();
        }

        public void Set(AvatarPartItem part, Color selectedColor)
        {
            container.Clear();

            // A null part leaves the row empty but keeps the previous currentPart.
            if (part is null) return;

            currentPart = part;

            var colors = part.AvailableColors.Colors.Select(ColorUtils.FromHex).ToArray();
            for (var i = 0; i < colors.Length; i++)
            {
                var color = colors[i];
                var button = CreateColorButton(color);
                button.focusable = true;
                button.Clicked(() => ColorClicked(button, color));
                // Active only on exact Color equality with selectedColor; the first and last
                // classes mark the ends, so a single color gets both.
                button.EnableInClassList("active", color == selectedColor);
                button.EnableInClassList("first", i == 0);
                button.EnableInClassList("last", i == colors.Length - 1);
                container.Add(button);
            }
        }

        private VisualElement CreateColorButton(Color color)
        {
            var background = new VisualElement();
            background.EnableInClassList("colorDotBackground", true);
            var foreground = new VisualElement() { name = "Foreground" };
            foreground.EnableInClassList("colorDot", true);
            foreground.style.backgroundColor = color;
            background.Add(foreground);
            return background;
        }

        /// <summary>
        /// Moves the active class to the clicked dot alone, then raises the event.
        /// </summary>
        private void ColorClicked(VisualElement sender, Color color)
        {
            foreach (var child in container.Children())
            {
                child.EnableInClassList("active", child == sender);
            }

            SelectedColorChanged?.Invoke(currentPart, color);
        }
    }
}
