/*
 * Shows a set of filter toggle buttons for part tiles and keeps the active predicates that
 * SatisfiesFilters checks tiles against. A single button sits inline in this element. From the
 * second button on, all of them move into filtersContainer, which is inside an overlay opened and
 * closed by toggleFilters. Each filter button's SelectionChanged adds or removes its predicate and
 * raises FiltersChanged, and opening or closing the overlay raises OverlayToggled. The overlay is
 * attached under the document root on first open, and toggleFilters is moved into it while open
 * and back into this element on close.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Sydenor.Backend.Translation;
using Sydenor.UI.UIToolkit.Common;
using Sydenor.UI.UIToolkit.Common.Elements;
using Sydenor.UI.UIToolkit.Common.Elements.Utils;
using Sydenor.UI.UIToolkit.Garage.Tiles;
using UnityEngine;
using UnityEngine.UIElements;
using PeldaRia.Utils;

namespace Sydenor.UI.UIToolkit.Garage.Content
{
    [UxmlElement]
    public partial class ContentFilter : VisualElement
    {
        private readonly VisualElement background;
        private readonly VisualElement filtersContainer;

        private readonly List<ToggleButton> filterToggles = new();
        /// <summary>
        /// Active predicates in the order their buttons were selected; a tile passes only if every
        /// one returns true.
        /// </summary>
        private readonly List<Func<PartTile, bool>> filters = new();

        private readonly ToggleButton toggleFilters;

        public Action? OverlayToggled;
        public Action? FiltersChanged;

        /// <summary>
        /// Set once the overlay has been inserted under the document root, so the ancestor walk
        /// runs only on the first open.
        /// </summary>
        private bool rootFound;
        /// <summary>
        /// Screen rectangle of toggleFilters, taken just before it moves into the overlay;
        /// LayoutContainer places both the toggle and the container from it.
        /// </summary>
        private Rect toggleFiltersWorldBound;

        public bool OverlayDisplayed => !background.ClassListContains("hidden");

        public StyleSheet StyleSheet
        {
            set
            {
                background.styleSheets.Add(value);
                filtersContainer.styleSheets.Add(value);
            }
        }

        public ContentFilter()
        {
            background = new VisualElement();
            // Clicking the overlay deselects toggleFilters, whose SelectionChanged then closes the
            // overlay through ToggleFilters(false).
            background.Clicked(() => toggleFilters.Selected = false);
            background.AddToClassList("overlay");
            background.AddToClassList("hidden");

            filtersContainer = new VisualElement();
            filtersContainer.AddToClassList("filtersContainer");

            toggleFilters = new ToggleButton();
            toggleFilters.AddToClassList("alternative");
            toggleFilters.AddToClassList("small");
            toggleFilters.SelectionChanged = ToggleFilters;

            Add(toggleFilters);
            background.Add(filtersContainer);

            // Both stay hidden until buttons are added: UpdateDisplay shows toggleFilters from the
            // second filter button on, and ToggleFilters shows the container.
            filtersContainer.SetDisplay(false);
            toggleFilters.SetDisplay(false);
        }

        private void ToggleFilters(bool show)
        {
            // Climbs to the nearest ancestor with the UI document root class, or to the topmost
            // ancestor if none has it.
            if (show && !rootFound)
            {
                VisualElement root = this;
                while (root.parent != null)
                {
                    root = root.parent;
                    if (root.ClassListContains("unity-ui-document__root")) break;
                }

                // Inserting at index 1 draws the overlay above the root's first child and below
                // any later ones; an empty root just gets it appended.
                if (1 > root.childCount)
                {
                    root.Add(background);
                }
                else
                {
                    root.Insert(1, background);
                }

                rootFound = true;
            }

            if (show)
            {
                // The bound is read before reparenting, while it still reflects the toggle's
                // inline position.
                toggleFiltersWorldBound = toggleFilters.worldBound;
                background.Add(toggleFilters);
                // The 20 ms delay lets a layout pass run first, so LayoutContainer can read the
                // container's resolved size after it is displayed further down in this method.
                schedule.Execute(LayoutContainer).StartingIn(20);
            }
            else
            {
                Add(toggleFilters);
                // Clears the absolute placement set by LayoutContainer so the toggle flows inline
                // again.
                schedule.Execute(() => {
                    toggleFilters.style.position = Position.Relative;
                    toggleFilters.style.top = new StyleLength(StyleKeyword.Auto);
                    toggleFilters.style.left = new StyleLength(StyleKeyword.Auto);
                }).StartingIn(20);
            }
            
            background.EnableInClassList("hidden", !show);
            filtersContainer.SetDisplay(show);

            OverlayToggled?.Invoke();
        }

        public void AddButton(ToggleButton button, Func<PartTile, bool> filterFunction)
        {
            button.Selected = false;
            button.AddToClassList("alternative");
            button.AddToClassList("small");
            // The button is made unselected before this handler is attached, so that reset does
            // not touch filters.
            button.SelectionChanged += selected =>
            {
                ToggleFilterFunction(filterFunction, selected);

                // Selecting a radio button deselects the other selected radio buttons, and their
                // own handlers then remove their predicates, so at most one radio filter stays
                // active; non-radio buttons are left alone.
                if (button.IsRadioButton && selected)
                {
                    filterToggles.Where(ft => ft.IsRadioButton && ft.Selected && !ft.Equals(button))
                        .ForEach(ft => ft.Selected = false);
                }
            };

            // When the second button arrives, the first is moved out of this element and both go
            // into filtersContainer, as do all later ones.
            switch (filterToggles.Count)
            {
                case 0:
                    Add(button);
                    break;
                case 1:
                    filterToggles[0].RemoveFromHierarchy();
                    filtersContainer.Add(filterToggles[0]);
                    filtersContainer.Add(button);
                    break;
                default:
                    filtersContainer.Add(button);
                    break;
            }

            // Only the first button gets no left margin; for example, the third button gets 16.
            button.style.marginLeft = filterToggles.Count == 0 ? 0 : 16;

            filterToggles.Add(button);

            UpdateDisplay();
        }

        private void ToggleFilterFunction(Func<PartTile, bool> func, bool active)
        {
            // Predicates are matched by delegate equality, so the same Func passed to AddButton is
            // the one added and removed.
            if (active && !filters.Contains(func))
            {
                filters.Add(func);
            }
            else
            {
                filters.Remove(func);
            }

            FiltersChanged?.Invoke();
        }

        public bool SatisfiesFilters(PartTile tile)
        {
            // With no active filter, every tile passes.
            if (filters.IsNullOrEmpty()) return true;

            return filters.All(filter => filter(tile));
        }

        public void RemoveFilters()
        {
            // Handlers are detached before removal, so no SelectionChanged fires while clearing;
            // FiltersChanged is not raised here either.
            filterToggles.ForEach(b =>
            {
                b.SelectionChanged = null;
                b.parent.Remove(b);
            });
            filterToggles.Clear();
            filters.Clear();

            UpdateDisplay();
        }

        private void UpdateDisplay()
        {
            toggleFilters.Set(I18n.Get("GarageFiltersLabel").ToUpperInvariant(),
                "Images/Design3/Garage/Icons/icon-filter-controls");

            // With zero or one filter button the toggle stays hidden, since a single button is
            // already shown inline.
            var showFilters = filterToggles.Count > 1;

            toggleFilters.SetDisplay(showFilters);
            toggleFilters.EnableInClassList("dropDown", showFilters);
        }

        private void LayoutContainer()
        {
            toggleFilters.style.position = Position.Absolute;
            toggleFilters.style.top = new StyleLength(toggleFiltersWorldBound.yMin);
            toggleFilters.style.left = new StyleLength(toggleFiltersWorldBound.xMin);

            // Half the height gives fully rounded ends; for example, a container 80 high gets
            // radius 40.
            var radius = filtersContainer.resolvedStyle.height * 0.5f;
            filtersContainer.style.borderTopLeftRadius = new StyleLength(radius);
            filtersContainer.style.borderTopRightRadius = new StyleLength(radius);
            filtersContainer.style.borderBottomLeftRadius = new StyleLength(radius);
            filtersContainer.style.borderBottomRightRadius = new StyleLength(radius);

            // The container sits 24 below the toggle, centred under it and clamped at 0; for
            // example, toggle xMin 100, width 60 and container width 400 give 130 − 200 = −70, so
            // left becomes 0.
            filtersContainer.style.top = new StyleLength(toggleFiltersWorldBound.yMax + 24f);
            filtersContainer.style.left =
                new StyleLength(Mathf.Max(toggleFiltersWorldBound.xMin + toggleFiltersWorldBound.width / 2f - filtersContainer.worldBound.width / 2f, 0f));
        }

        public void SetNavigation(UitkNavigation navigation)
        {
            // Expects at least one filter button, since it links down to filterToggles[0]. Each
            // button links up to the toggle and left or right to its neighbours, with null at
            // either end.
            navigation.Clear();

            toggleFilters.Navigation(navigation)
                .Down(filterToggles[0]);

            for (var i = 0; i < filterToggles.Count; i++)
            {
                filterToggles[i].Navigation(navigation)
                    .Up(toggleFilters)
                    .Right(i < filterToggles.Count - 1 ? filterToggles[i + 1] : null)
                    .Left(i > 0 ? filterToggles[i - 1] : null);
            }

            UitkScreen.GetScreen(panel).Focus(toggleFilters);
        }
    }
}
