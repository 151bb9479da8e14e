/*
 * Base group of filter chips. The data constructor creates one button per tag in a FilterTagGroup,
 * optionally loading an icon from Resources by slug. Every button added through AddButton starts
 * unselected by default, and its SelectionChanged is forwarded to ButtonChecked, so the owner
 * receives the slug and the requested state. UpdateButtons then syncs selection from the filter
 * state's SelectedTags and can hide unchecked chips. Subclasses use the parameterless constructor
 * and set Slug and PossibleButtons themselves.
 */
using System;
using System.Collections.Generic;
using Sydenor.Backend.Search;
using Sydenor.UI.Common.Search;
using UnityEngine;

namespace Sydenor.UI.UIToolkit.Search.Filters
{
    public class SearchFilterGroup
    {
        protected FilterTagGroup data;
        protected string Slug { get; set; }

        public Action<string, bool> ButtonChecked { get; set; }
        public Action ButtonsRefreshed { get; set; }

        /// <summary>
        /// Set by the constructors, while Buttons collects every button created through AddButton.
        /// </summary>
        public List<SearchFilterButton> PossibleButtons { get; protected set; }
        public List<SearchFilterButton> Buttons { get; } = new();
        private bool autoLoadIcons;

        public SearchFilterGroup() { }
        
        public SearchFilterGroup(FilterTagGroup data, bool autoIcons = false)
        {
            this.data = data;
            autoLoadIcons = autoIcons;
            PossibleButtons = new List<SearchFilterButton>();
            foreach (var tag in data.Tags)
            {
                var button = AddButton(tag.Name, tag.Name, tag.Slug, autoLoadIcons: autoLoadIcons);
                PossibleButtons.Add(button);
            }
        }

        public virtual void UpdateButtons(ISearchFilterData filterState, bool showOnlyCheckedTags)
        {
            foreach (var button in Buttons)
            {
                // Selection is an exact slug match against the filter state's selected tags.
                var selected = filterState.SelectedTags.Contains(button.Slug);
                // With showOnlyCheckedTags true, only selected chips stay visible; with false, all
                // are shown.
                button.SetDisplay(!showOnlyCheckedTags || selected);
                button.Selected = selected;
            }
        }

        protected SearchFilterButton AddButton(string name, string text, string slug, string icon = null, bool autoLoadIcons = false)
        {
            var button = AddButton(new SearchFilterButton(name, text, slug, icon));
            // An automatic icon is tried only when no explicit icon path was given.
            if (autoLoadIcons && string.IsNullOrEmpty(icon))
            {
                button.SetIcon(TryGetAutoIcon(slug));
            }

            return button;
        }

        protected SearchFilterButton AddButton(string name, string text, string slug, Sprite sprite)
        {
            return AddButton(new SearchFilterButton(name, text, slug, sprite));
        }

        protected T AddButton<T>(T button, bool selected = false) where T : SearchFilterButton
        {
            button.Selected = selected;
            // Routes each chip click through OnButtonClicked to ButtonChecked, so the group's
            // owner decides whether the tag becomes selected.
            button.SelectionChanged += OnButtonClicked;
            
            Buttons.Add(button);
            return button;
        }

        private void OnButtonClicked(string slug, bool state)
        {
            ButtonChecked?.Invoke(slug, state);
        }

        private Sprite TryGetAutoIcon(string filterTag)
        {
            if (string.IsNullOrEmpty(filterTag))
            {
                return null;
            }
            
            // Looks under "Images/Design3/Filtering/TagIcons/" plus the slug; when nothing is
            // found, Resources.Load returns null and SetIcon hides the icon.
            return Resources.Load<Sprite>("Images/Design3/Filtering/TagIcons/" + filterTag);
        }
    }
}
