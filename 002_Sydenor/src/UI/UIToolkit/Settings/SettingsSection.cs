/*
 * Base for each settings tab: it keeps the shared SettingsController, shows dropdowns anchored to
 * a button through the parent screen, and reports the item the user hovers or focuses through
 * OnItemSelected. Init stores the controller before calling the InitOnHoverHints hook, where
 * subclasses can register items with OnItemHover.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Sydenor.Backend.Settings;
using Sydenor.UI.UIToolkit.Common.Elements;
using Sydenor.UI.UIToolkit.Common.Elements.Dropdown;
using Sydenor.UI.UIToolkit.Common.Elements.Utils;
using UnityEngine;
using UnityEngine.UIElements;

namespace Sydenor.UI.UIToolkit.Settings
{
    public abstract class SettingsSection : UitkTemplateScript
    {
        private const int DropdownWidth = 360;

        public Action UpdateNavigation { get; set; }
        public Action<VisualElement, SettingsType> OnItemSelected { get; set; }

        /// <summary>
        /// Subclasses may change this before opening a dropdown; it is passed to each new
        /// DropdownList.
        /// </summary>
        protected int DropdownOptionHeight { get; set; } = 88;
        protected SettingsController controller;
        private bool dropdownOpened;

        protected SettingsSection(VisualElement root) : base(root)
        {
        }

        public virtual void Init(SettingsController controller)
        {
            this.controller = controller;
            InitOnHoverHints();
        }

        protected virtual void InitOnHoverHints()
        {
        }

        protected void ShowDropdown(Button button, IReadOnlyCollection<string> items, int selectedIndex,
            Action<int> onSelect, Func<int, string> getButtonText = default)
        {
            ShowDropdown(button, items, null, selectedIndex, onSelect, getButtonText);
        }

        protected void ShowDropdown(Button button, IReadOnlyCollection<string> items,
            IReadOnlyCollection<string> optionImages, int selectedIndex, Action<int> onSelect, Func<int, string> getButtonText = default)
        {
            // The offset centres the 360-wide list on the button and shifts it 32 down; a 200-wide
            // button gives x = -(360 - 200) / 2 = -80.
            var dropdown = new DropdownList(button, items, selectedIndex,
                DropdownWidth, DropdownOptionHeight, optionImages)
            {
                PlacementOffset = new Vector2(-Mathf.Abs(DropdownWidth - button.resolvedStyle.width) / 2, 32),
                OnSelect = (i) =>
                {
                    // The caller's handler runs before the label changes; the label becomes
                    // getButtonText's result or the item text in upper case.
                    onSelect(i);
                    button.text = (getButtonText != null) ? getButtonText(i) : items.ElementAt(i).ToUpper();
                }
            };

            // While the list is open, hovering no longer changes the selected item; the close
            // callback clears this flag and the toggled look.
            dropdownOpened = true;
            ParentScreen.ShowDropdown(dropdown, () =>
            {
                button.EnableInClassList("toggled", false);
                dropdownOpened = false;
            });
            button.EnableInClassList("toggled", true);
        }

        /// <summary>
        /// Hover is ignored while a dropdown is open, but focus always reports. The trickle-down
        /// registration also catches focus landing on the item's children.
        /// </summary>
        protected void OnItemHover(VisualElement item, SettingsType settingsType)
        {
            item.AddManipulator(new HoverManipulator()
            {
                OnEnter = () =>
                {
                    if (dropdownOpened)
                    {
                        return;
                    }

                    OnItemSelected?.Invoke(item, settingsType);
                }
            });
            item.RegisterCallback<FocusInEvent>(
                _ =>
                {
                    OnItemSelected?.Invoke(item, settingsType);
                }, TrickleDown.TrickleDown);
        }
    }
}
