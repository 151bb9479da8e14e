/*
 * Stacks an optional header and any added items in a vertical filter-panel section and sets its
 * own height from the active items. It also wires directional navigation. GetBorderNodes gives a
 * parent the section's outer top, right, bottom and left nodes. Navigation links each child
 * section that has focusable nodes to the child above and the child below, or to the header and
 * the outer neighbours at the ends. Child sections are given the section's NeedsNavigationUpdate
 * callback.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Sydenor.UI.Common.Consts;
using Sydenor.UI.Common.Factories;
using Sydenor.UI.Common.Navigation;
using static Sydenor.UI.Common.Navigation.Node;
using Sydenor.UI.Common.Styles;
using PeldaRia.UI;
using PeldaRia.UI.Controller;
using TMPro;
using Unity.VisualScripting;
using UnityEngine;
using UnityEngine.UI;

namespace Sydenor.UI.Common.Search.FilterPanel
{
    public class SectionView : UIRect, IFilterSection
    {
        private readonly List<UIRect> items = new List<UIRect>();
        private Insets margins = new Insets(80, 40, 80, 40);
        private FilterPanelHeaderView header;

        protected override void Initialize()
        {
            base.Initialize();
            LayoutChildrenMode = LayoutChildrenModeType.Width;
            header = Create<FilterPanelHeaderView>(transform, "header");
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            // The seed is margins.top - 40 because each item adds a 40 gap, so the first active
            // item sits at margins.top. Inactive items are skipped. With two active items 100
            // high, they sit at top T and T+140, and Height is T+240 plus the bottom margin.
            Height = margins.bottom + items.Where(item => item.Active)
                .Aggregate(margins.top - 40, (top, item) =>
                 {
                     item.Width = Width - margins.leftRight;
                     item.LayoutChildrenIfNeeded();
                     item.Left = margins.left;
                     item.Top = top + 40;
                     return item.Bottom;
                 });
        }

        public void SetTitle(string text, UIRect nextToTitleItem = null)
        {
            header.Set(text, nextToTitleItem);
            // The header always exists as a child, but it joins the layout only while it has text,
            // and it is kept at index 0 so it sits above every item.
            if (string.IsNullOrEmpty(text))
            {
                items.Remove(header);
            }
            else if (!items.Contains(header))
            {
                items.Insert(0, header);
            }
            NeedsLayoutChildren = true;
        }

        public void AddItem(UIRect item)
        {
            item.Parent = transform;
            // Assigning SizeChanged replaces any handler the item already had, so a resize of the
            // item triggers relayout of this section.
            item.SizeChanged = () => NeedsLayoutChildren = true;
            items.Add(item);
            if (item is IFilterSection iFilterSection)
            {
                // The delegate is read when the item is added, so NeedsNavigationUpdate must
                // already be set for the child to get it.
                iFilterSection.NeedsNavigationUpdate = NeedsNavigationUpdate;
            }
            NeedsLayoutChildren = true;
        }

        private List<NavBox> ChildNavBoxes(UINavigation navigation)
        {
            return items.OfType<IFilterSection>()
                .Select(section => section.GetBorderNodes(navigation))
                .ToList();
        }

        public NavBox GetBorderNodes(UINavigation navigation)
        {
            var header = this.header.NavigableItem;
            var headerNode = navigation.Add(header);
            var childNavigableItems = ChildNavBoxes(navigation).NotNull().ToList();
            // A section with no focusable child boxes reports null even if it has a header, so a
            // parent's NotNull filtering drops it.
            if (childNavigableItems.Count == 0)
            {
                return null;
            }
            // The top edge prefers the header node. Right and left come from the first child box
            // and bottom from the last.
            return new NavBox(headerNode ?? childNavigableItems.FirstOrDefault()?.Top,
                              childNavigableItems.FirstOrDefault()?.Right,
                              childNavigableItems.LastOrDefault()?.Bottom,
                              childNavigableItems.FirstOrDefault()?.Left);
        }

        public void Navigation(UINavigation navigation, NavBox neighbours, RectTransform panel, bool last)
        {
           var header = this.header.NavigableItem;
            var headerNode = navigation.Add(header);
            var sections = items.OfType<IFilterSection>().ToList();
            var navigableSections = new List<IFilterSection>();
            var childNavigableItems = ChildNavBoxes(navigation);
            // Null boxes are dropped from navigableSections and navBoxes alike, so index i in both
            // lists refers to the same child, because both come from the same OfType ordering of
            // items.
            for (var i = 0; i < childNavigableItems.Count; i++)
            {
                if (childNavigableItems[i] != null)
                {
                    navigableSections.Add(sections[i]);
                }
            }
            var navBoxes = childNavigableItems.NotNull().ToList();
            for (var i = 0; i < navigableSections.Count; ++i)
            {
                var section = navigableSections[i];
                // The first child points up to the header, or to the outer top when there is no
                // header node. Each later child points up to the previous child's bottom, and each
                // child points down to the next child's top, with the last child using the outer
                // bottom. Only the final child inherits last.
                var neighbour = new NavBox(i > 0 ? navBoxes[i - 1].Bottom : headerNode ?? neighbours.Top,
                                           null,
                                           i < navBoxes.Count - 1 ? navBoxes[i + 1].Top : neighbours.Bottom,
                                           null);
                section.Navigation(navigation, neighbour, panel, last && i == navBoxes.Count - 1);
            }
            // Header down targets the first focusable child box, or the outer bottom when there
            // is none.
            headerNode?.Up(neighbours.Top).Down(navBoxes.FirstOrDefault()?.Top ?? neighbours.Bottom);
        }

        public Action NeedsNavigationUpdate { get; set; }

        public static UIImageLabel CreateNoticeLabel(Transform transform, string goName, string text)
        {
            // The result is a pill-shaped label 72 high with corner radius 36, widened by 48
            // beyond its created width and cut off with an ellipsis when its text overflows.
            var disableLabel = ImageLabelFactory.Design3.Create(transform, goName, LabelStyles.Text20Bold,
                Resources.Load<Sprite>("Images/Design3/MainScreen/Search/icon-info-outline"),
                Colors.Design3.Text.Muted, text);
            disableLabel.BackgroundColor = Colors.Design3.Background.Notice;
            disableLabel.Label.OverflowMode = TextOverflowModes.Ellipsis;
            disableLabel.Height = 72;
            disableLabel.CornerRadius = Vector4.one * (disableLabel.Height / 2);
            disableLabel.Width += 48;
            return disableLabel;
        }
    }
}
