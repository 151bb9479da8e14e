/*
 * Lays out filter buttons in one horizontally scrolling row, grouped by FilterBarButtonGroup, with
 * a thin separator after each non-empty group. Set stores the filter state and, on its first call
 * only, creates the groups and wires their callbacks. UpdateState has each group rebuild its
 * buttons and then collects buttons and separators in display order for LayoutChildren to place
 * left to right. A button toggle goes to ButtonStateChanged: the subclass's UpdateFilter derives
 * the new state, the bar is rebuilt, and FilterChanged is raised. The active buttons can also be
 * chained into a UINavigation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Sydenor.Backend.Search;
using Sydenor.UI.Common.Consts;
using Sydenor.UI.Common.Navigation;
using PeldaRia.UI;
using PeldaRia.Utils;
using UnityEngine.UI;

namespace Sydenor.UI.Common.Search
{
    public abstract class BaseFilterBarView : UIScrollView
    {
        protected readonly List<FilterBarButtonGroup> filterButtonGroups = new List<FilterBarButtonGroup>();
        private readonly List<UIRect> separators = new List<UIRect>();
        /// <summary>
        /// The buttons in bar order, used for navigation; sortedElements also holds the separators
        /// and sets the layout order.
        /// </summary>
        private readonly List<SearchFilterButtonView> activeButtons = new List<SearchFilterButtonView>();
        private readonly List<UIRect> sortedElements = new List<UIRect>();
        protected ISearchFilterData filterState;
        /// <summary>
        /// Once set it stays set until UpdateState finds nothing to show, because Set only ORs new
        /// values in.
        /// </summary>
        private bool showOnlyCheckedTags;
        public Action<ISearchFilterData> FilterChanged;

        protected abstract ISearchFilterData UpdateFilter(SearchFilterButtonView button);

        public void Set(IReadOnlyList<FilterTagGroup> data, ISearchFilterData filter, bool showOnlyChecked = false)
        {
            filterState = filter;
            showOnlyCheckedTags |= showOnlyChecked;
            // Groups and their callbacks are created once; later calls reuse them and ignore the
            // data argument.
            if (filterButtonGroups.Count <= 0)
            {
                Populate(data);
                filterButtonGroups.ForEach(group =>
                {
                    group.ButtonChecked = ButtonStateChanged;
                    group.ButtonParent = Content.transform;
                    group.ButtonsRefreshed = UpdateState;
                });
            }

            UpdateState();
        }

        protected virtual void Populate(IReadOnlyList<FilterTagGroup> data)
        {
            data.ForEach(x => filterButtonGroups.Add(new SimpleFilterBarButtonGroup(x)));
        }

        protected override void Initialize()
        {
            base.Initialize();
            Vertical = false;
            // Horizontal-only scrolling, so the horizontal scroll bar object is removed.
            Destroy(HorizontalScrollBar.gameObject);
        }

        private void UpdateState()
        {
            // A destroyed Unity object compares equal to null, so a late async ButtonsRefreshed
            // callback after destruction does nothing.
            if (this == null)
                return;

            var separatorsIndex = 0;
            // Separators are kept for reuse: all are hidden first, then one is shown for each
            // non-empty group.
            separators.ForEach(x => { x.Active = false; });

            activeButtons.Clear();
            sortedElements.Clear();

            filterButtonGroups.ForEach(x => x.UpdateButtons(filterState, showOnlyCheckedTags));

            foreach (var buttonGroup in filterButtonGroups)
            {
                var buttons = buttonGroup.Buttons;
                // Empty groups add neither buttons nor a separator.
                if (buttons.Count == 0) continue;
                buttons.ForEach(x => x.SetPreferredSize());
                activeButtons.AddRange(buttons);
                sortedElements.AddRange(buttons);

                // Separators are created lazily; for example three non-empty groups use indices 0,
                // 1 and 2, creating any not yet made.
                if (separatorsIndex >= separators.Count)
                {
                    separators.Add(AddSeparator($"separator-{separatorsIndex}", Content.transform));
                }

                var sep = separators[separatorsIndex++];
                sep.Active = true;
                sortedElements.Add(sep);
            }

            // If showing only checked tags would leave the bar empty, it falls back to all tags;
            // the recursion runs at most once because the flag is now false.
            if (showOnlyCheckedTags && activeButtons.Count == 0)
            {
                showOnlyCheckedTags = false;
                UpdateState();
                return;
            }

            // Every non-empty group ends with a separator, so the trailing one is hidden. It stays
            // in sortedElements, so LayoutChildren still counts its width and gap.
            var lastElement = sortedElements.LastOrDefault();
            if (lastElement != null && !(lastElement is SearchFilterButtonView))
            {
                lastElement.Active = false;
            }

            NeedsLayoutChildren = true;
        }

        private void ButtonStateChanged(SearchFilterButtonView button)
        {
            // The order matters: derive the new state, rebuild the buttons from it, then hand the
            // same state to listeners.
            filterState = UpdateFilter(button);

            UpdateState();

            FilterChanged?.Invoke(filterState);
        }

        private UIView AddSeparator(string goName, UnityEngine.Transform parent)
        {
            var separator = Create<UIView>(parent, goName);
            separator.Width = 1;
            separator.Height = 72;
            separator.BackgroundColor = Colors.Design3.NonContextual.ElectricIndigo.Default;
            return separator;
        }

        public void SetPreferredHeight()
        {
            Height = 72;
            NeedsLayoutChildren = true;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            var left = 0f;
            foreach (var button in sortedElements)
            {
                button.Top = 0;
                button.Left = left;
                // Each element starts 16 units after the previous one ends; for buttons 100 and 80
                // wide followed by a 1-wide separator, lefts are 0, 116 and 212 and the content
                // width is 229.
                left += button.Width + 16f;
            }

            Content.Height = Height;
            Content.Width = left;
        }

        private List<Node> GetNodes(UINavigation navigation)
        {
            var nodes = new List<Node>();
            // Registers each active button with the navigation and returns the nodes in bar order.
            activeButtons.ForEach(button => { nodes.Add(navigation.Add(button.ButtonComponent, null, true, null, Node.ModePresetAuto)); });
            return nodes.ToList();
        }

        public Node.NavBox GetBorderNodes(UINavigation navigation)
        {
            var nodes = GetNodes(navigation);
            if (nodes.Count != 0)
            {
                // Only the first button forms the border box; with no buttons an empty box is
                // returned.
                return new Node.NavBox(nodes[0]);
            }
            return new Node.NavBox();
        }

        public void Navigation(
            UINavigation navigation,
            Node leftNeighbour,
            UnityEngine.RectTransform topNeighbour,
            Node bottomNode = null,
            UnityEngine.RectTransform bottomNeighbour = null)
        {
            var nodes = GetNodes(navigation);
            // Chains the nodes left to right: the first points left to leftNeighbour, and the last
            // gets no right link.
            for (var i = 0; i < nodes.Count; i++)
            {
                nodes[i].Left(i == 0
                    ? leftNeighbour
                    : nodes[i - 1]);

                if (i < nodes.Count - 1)
                    nodes[i].Right(nodes[i + 1]);

                if (topNeighbour != null)
                    nodes[i].Up(topNeighbour);

                // A down link is set only when bottomNeighbour is given, and bottomNode takes
                // precedence over it when both are set.
                if (bottomNeighbour != null)
                {
                    if (bottomNode != null)
                    {
                        nodes[i].Down(bottomNode);
                    }
                    else
                    {
                        nodes[i].Down(bottomNeighbour);
                    }
                }
            }
        }
    }
}
