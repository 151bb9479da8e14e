/*
 * A Button that flips a selected state on each click and reports every change through
 * SelectionChanged, showing an icon, a title and two more icon slots in a row. The "selected"
 * class follows the state for styling.
 */
using Sydenor.UI.UIToolkit.Common.Elements.Utils;
using System;
using Sydenor.UI.UIToolkit.Common.Elements;
using UnityEngine;
using UnityEngine.UIElements;

namespace Sydenor.UI.UIToolkit.Garage.Content
{
    [UxmlElement]
    public partial class ToggleButton : Button
    {
        private readonly VisualElement icon;
        private readonly Label title;
        private readonly VisualElement secondaryIcon;
        private readonly VisualElement dropdownIcon;

        private bool selected;
        
        public Action<bool>? SelectionChanged;
        
        [UxmlAttribute]
        public bool Selected
        {
            get => selected;
            set
            {
                // The setter raises SelectionChanged even when the value is unchanged, so
                // assigning false to an unselected button still notifies listeners.
                selected = value;
                EnableInClassList("selected", selected);
                SelectionChanged?.Invoke(selected);
            }
        }
        
        /// <summary>
        /// Only a flag here; ContentFilter reads it to keep radio filters mutually exclusive.
        /// </summary>
        public bool IsRadioButton { get; set; }

        public ToggleButton()
        {
            style.flexDirection = FlexDirection.Row;

            icon = new VisualElement();
            icon.AddToClassList("icon");

            title = new Label();
            title.AddToClassList("default");
            title.AddToClassList("bold24");

            secondaryIcon = new VisualElement();
            secondaryIcon.AddToClassList("secondaryIcon");

            dropdownIcon = new VisualElement();
            dropdownIcon.AddToClassList("dropdownIcon");

            Add(icon);
            Add(title);
            Add(secondaryIcon);
            Add(dropdownIcon);
            
            this.Clicked(() => Selected = !Selected);
        }

        public void Set(string text, string iconPath)
        {
            // Resources.Load returns null when the path holds no Texture2D, which leaves the icon
            // without an image.
            icon.style.backgroundImage = new StyleBackground(Resources.Load<Texture2D>(iconPath));
            title.text = text;
        }
    }
}
