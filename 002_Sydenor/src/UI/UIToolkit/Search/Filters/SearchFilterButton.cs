/*
 * Wraps a UI Toolkit Button as a toggle-style filter chip with an icon, a label and a cross icon,
 * and tracks selection only through the "selected" class. A click does not change the selection
 * itself: it raises SelectionChanged with the slug and the inverse of the current state, and
 * whoever handles it sets Selected. One base constructor builds a new button with the
 * "filter-button" class. The other wraps a given button, reusing its "icon"-class child and
 * "Label"-named label when present and creating them otherwise. The remaining constructors chain
 * to the parameterless one and fill in name, slug, text and an icon from a Resources path or a
 * sprite.
 */
using System;
using Sydenor.UI.UIToolkit.Common.Elements;
using Sydenor.UI.UIToolkit.Common.Elements.Utils;
using UnityEngine;
using UnityEngine.UIElements;

namespace Sydenor.UI.UIToolkit.Search.Filters
{
    public class SearchFilterButton : UitkTemplateScript
    {
        public Button ButtonElement { get; private set; }
        public string Name { get; set; }
        public string Slug { get; set; }

        private readonly Label label;
        protected readonly VisualElement icon;

        private string GetAnalyticsName()
        {
            // Names the action a click requests: "slug_off" while selected, since the click asks
            // to deselect, and "slug_on" otherwise.
            return Slug + "_" + (Selected ? "off" : "on");
        }

        public string Text
        {
            get => label.text;
            set => label.text = value;
        }

        public bool Selected
        {
            get => ButtonElement.ClassListContains(@"selected");
            // Selection is stored only as the "selected" class on the button, so styling and state
            // cannot disagree.
            set => ButtonElement.EnableInClassList(@"selected", value);
        }

        public Action<string, bool> SelectionChanged { get; set; }

        private static Button CreateBasicButton()
        {
            var result = new Button();
            result.AddToClassList(@"filter-button");
            return result;
        }

        public SearchFilterButton() : base(CreateBasicButton())
        {
            ButtonElement = Root as Button;
            // Reuses an existing icon element under the root when one exists; otherwise a new one
            // is created and appended.
            icon = Root.Q(className: @"icon");
            if (icon == null)
            {
                icon = new VisualElement();
                icon.AddToClassList(@"icon");
                ButtonElement.Add(icon);
            }

            label = Root.Q<Label>(@"Label");
            if (label == null)
            {
                label = new Label();
                ButtonElement.Add(label);
            }

            // Each construction appends a new cross-icon element after the icon and label.
            var xIcon = new VisualElement();
            xIcon.AddToClassList(@"cross-icon");
            ButtonElement.Add(xIcon);

            // Passes the requested new state, !Selected, to the handler without toggling Selected
            // itself.
            ButtonElement.Clicked(() => SelectionChanged?.Invoke(Slug, !Selected), GetAnalyticsName);
        }

        public SearchFilterButton(Button button) : base(button)
        {
            ButtonElement = button;

            // Same lookup-or-create steps as the parameterless constructor, applied to the
            // caller's button.
            icon = ButtonElement.Q(className: @"icon");
            if (icon == null)
            {
                icon = new VisualElement();
                icon.AddToClassList(@"icon");
                ButtonElement.Add(icon);
            }
            label = ButtonElement.Q<Label>(@"Label");
            if (label == null)
            {
                label = new Label();
                ButtonElement.Add(label);
            }

            var xIcon = new VisualElement();
            xIcon.AddToClassList(@"cross-icon");
            ButtonElement.Add(xIcon);
            
            ButtonElement.Clicked(() => SelectionChanged?.Invoke(Slug, !Selected), GetAnalyticsName);
        }

        public void SetIcon(Sprite sprite)
        {
            // A null sprite clears the background and hides the icon; a non-null one shows it.
            icon.style.backgroundImage = sprite?.texture;
            icon.SetDisplay(sprite != null);
        }
        
        public SearchFilterButton(string name, string text, string slug = null, string icon = null) : this()
        {
            Name = name;
            Slug = slug;
            label.text = text;

            // The icon parameter is a Resources path and shadows the field, hence this.icon; a
            // null or empty path hides the icon.
            this.icon.SetDisplay(!string.IsNullOrEmpty(icon));
            if (!string.IsNullOrEmpty(icon))
            {
                this.icon.style.backgroundImage = Resources.Load<Texture2D>(icon);
            }
        }
        
        public SearchFilterButton(string name, string text, string slug, Sprite sprite) : this()
        {
            Name = name;
            Slug = slug;
            label.text = text;

            icon.SetDisplay(sprite != null);
            // Shows the icon only for a non-null sprite and sets the background through
            // Background.FromSprite.
            icon.style.backgroundImage = Background.FromSprite(sprite);
        }
    }
}
