/*
 * Builds the garage category menu. Once the avatar categories load, SetSelectedCategory shows one
 * MenuButton for every category that shares the selected category's type and marks the selected
 * one. Buttons are cached by category id and reused across selections. Clicking or submitting a
 * button only raises CategorySelected, so the highlight changes only when SetSelectedCategory is
 * next called. Root geometry changes pick a button layout from the parent's height and push it to
 * every cached button.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Sydenor.Backend.Avatar;
using Sydenor.Backend.Avatar.Model;
using Sydenor.UI.UIToolkit.Common.Elements;
using Sydenor.UI.UIToolkit.Common.Elements.Utils;
using UnityEngine.UIElements;

namespace Sydenor.UI.UIToolkit.Garage.Menu
{
    public class MenuView : UitkTemplateScript
    {
        public enum ButtonLayout
        {
            Default,
            NoMargin,
            NoLabel
        }
        
        private readonly IAvatarInfoManager avatarInfoManager;
        private readonly VisualElement menu;

        /// <summary>
        /// Cache keyed by category id; entries are never removed, so each category's button and its
        /// event handlers are created once.
        /// </summary>
        private readonly Dictionary<string, MenuButton> menuButtons = new();
        /// <summary>
        /// Empty until LoadCategories completes, so calls to SetSelectedCategory before then find
        /// no match.
        /// </summary>
        private IEnumerable<AvatarCategoryData> categories = new List<AvatarCategoryData>();

        private ButtonLayout buttonLayout;
        private string selectedCategoryType = string.Empty;
        private string selectedCategoryId = string.Empty;

        public Action<string>? CategorySelected;

        /// <summary>
        /// Counts cached buttons, not those currently in menu, so it stays true after the menu is
        /// cleared.
        /// </summary>
        public bool ShowingButtons => menuButtons.Count > 0;

        public MenuView(VisualElement root) : base(root)
        {
            avatarInfoManager = Caliburn.Micro.IoC.Get<IAvatarInfoManager>();

            // Starts loading without waiting, so the constructor carries on while categories is
            // still empty.
            LoadCategories();

            root.RegisterCallback<GeometryChangedEvent>(GeometryChanged);

            menu = root.AssertQ("Menu");
            menu.Clear();
        }

        private async void LoadCategories()
        {
            var categoryData = await avatarInfoManager.GetAllAvatarCategoryAsync(CancellationToken.None);
            categories = categoryData;
        }

        private void GeometryChanged(GeometryChangedEvent evt)
        {
            // A missing parent or an unresolved height of 0 skips the update and keeps the last
            // layout.
            var parentHeight = Root.parent?.resolvedStyle.height ?? 0;
            if (parentHeight <= 0) return;

            var newButtonLayout = GetButtonLayout(parentHeight);
            if (buttonLayout == newButtonLayout) return;

            buttonLayout = newButtonLayout;

            UpdateButtonsLayout();
        }

        private static ButtonLayout GetButtonLayout(float parentHeight)
        {
            // Thresholds are inclusive: 1440 gives Default, 1080 gives NoMargin and 899 gives
            // NoLabel.
            return parentHeight switch
            {
                >= 1440f => ButtonLayout.Default,
                >= 900f => ButtonLayout.NoMargin,
                _ => ButtonLayout.NoLabel
            };
        }

        private void UpdateButtonsLayout()
        {
            foreach (var button in menuButtons.Values)
                button.SetLayout(buttonLayout);
        }

        public void SetSelectedCategory(string selectedCategoryId)
        {
            // Repeating the current id does nothing; an id with no matching category is not kept,
            // so it can be set again once categories load.
            if (this.selectedCategoryId == selectedCategoryId) return;

            this.selectedCategoryId = selectedCategoryId;

            if (string.IsNullOrEmpty(selectedCategoryId))
            {
                menu.Clear();
                return;
            }

            var selectedCategory = categories.FirstOrDefault(c => c.Id == selectedCategoryId);
            if (selectedCategory == null)
            {
                this.selectedCategoryId = string.Empty;
                menu.Clear();
                return;
            }

            // The menu is cleared only when the category type differs from the stored one; a type
            // change stores the new type and rebuilds from empty.
            if (selectedCategoryType != selectedCategory.CategoryType)
            {
                menu.Clear();
                selectedCategoryType = selectedCategory.CategoryType;
            }
            else
            {
                selectedCategoryType = selectedCategory.CategoryType;
            }

            // Every category of the selected type is shown, and only the one matching
            // selectedCategoryId is marked selected.
            var categoriesToDisplay = categories.Where(c => c.CategoryType == selectedCategory.CategoryType);
            foreach (var category in categoriesToDisplay)
            {
                var button = GetOrCreateMenuButton(category);
                button.SetSelected(category.Id == selectedCategoryId);
                menu.Add(button);
            }
        }

        private MenuButton GetOrCreateMenuButton(AvatarCategoryData category)
        {
            if (menuButtons.TryGetValue(category.Id, out var button)) return button;

            button = new MenuButton();
            // New buttons take the current layout, so they match the buttons already updated by
            // UpdateButtonsLayout.
            button.Set(category.Title, GetIconPath(category), buttonLayout);

            // Mouse clicks and navigation submit both report the same category id.
            button.RegisterCallback<ClickEvent>(_ => CategorySelected?.Invoke(category.Id));
            button.RegisterCallback<NavigationSubmitEvent>(_ => CategorySelected?.Invoke(category.Id));

            menuButtons.Add(category.Id, button);

            return button;
        }

        /// <summary>
        /// Ids without an entry get a null path.
        /// </summary>
        private static string? GetIconPath(AvatarCategoryData category)
        {
            return category.Id switch
            {
                "frame" => "Images/Design3/Garage/Icons/icon-frame",
                "wheels" => "Images/Design3/Garage/Icons/icon-wheel",
                "jersey" => "Images/Design3/Garage/Icons/icon-jersey",
                "bibs" => "Images/Design3/Garage/Icons/icon-bibs",
                "helmet" => "Images/Design3/Garage/Icons/icon-helmet",
                "shoes" => "Images/Design3/Garage/Icons/icon-shoes",
                "glasses" => "Images/Design3/Garage/Icons/icon-glasses",
                "gloves" => "Images/Design3/Garage/Icons/icon-gloves",
                "socks" => "Images/Design3/Garage/Icons/icon-socks",
                "watch" => "Images/Design3/Garage/Icons/icon-watch",
                _ => null
            };
        }
    }
}
