/*
 * Side panel with a close button, a centred title and separator, and a virtualised vertical list
 * driven by RecyclingComponent and an IListSidePanelDataSource. The DataSource setter wires item
 * creation and binding. Bound items are laid out at panel width and their heights are cached by
 * index; unmeasured indices use the data source's MaxItemHeight, and item tops come from summing
 * heights. Loading, error and empty overlays share the scroll view's area, and UpdateItems,
 * ShowErrorView and the retry action switch between them. UpdateNavigation links the close button
 * to either the retry button or the visible filter sections, and focus changes scroll the focused
 * item into view.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Sydenor.UI.Common.Buttons;
using Sydenor.UI.Common.Content.ContainerViews;
using Sydenor.UI.Common.Factories;
using Sydenor.UI.Common.Navigation;
using Sydenor.UI.Common.Search.FilterPanel;
using Sydenor.UI.Common.Styles;
using Sydenor.UI.Common.Views;
using PeldaRia.UI;
using UnityEngine;
using UnityEngine.UI;
using Colors = Sydenor.UI.Common.Consts.Colors;

namespace Sydenor.UI.Common.SidePanelScreen
{
    public class RecyclingListSidePanelView : UIView, IPanelView
    {
        private enum SeparatorAnchor
        {
            Top, Bottom, None
        }

        /// <summary>
        /// Row count passed as the second argument of RequestMore when the recycler asks for
        /// preloading.
        /// </summary>
        public int LoadMoreRows { get; set; } = 5;

        /// <summary>
        /// Called with the recycler's offset and LoadMoreRows.
        /// </summary>
        public Action<int, int> RequestMore;

        private const string CloseIconPath = "Images/Design3/MainScreen/ContentMenu/icon-close";

        private SimpleButton closeButton;
        private UIView titleSeparator;
        private UILabel titleLabel;

        private UIScrollView scrollView;

        private RecyclingComponent recycling;
        /// <summary>
        /// Measured item heights keyed by item index, filled each time an item is bound.
        /// </summary>
        private readonly Dictionary<int, float> heights = new Dictionary<int, float>();
        private IListSidePanelDataSource dataSource;

        private const int StartPreloadingRows = 3;
        private LoadingView loadingView;
        private ErrorScreenOverlayView errorView;
        private EmptyView emptyView;
        private EmptyViewModel emptyViewModel;
        private UINavigation navigation;

        public Action NeedsUpdateNavigation { get; set; }

        public IListSidePanelDataSource DataSource
        {
            get => dataSource;

            set
            {
                dataSource = value;

                // The setter uses recycling, which is only created in Initialize, so DataSource
                // must be assigned after the view is initialised.
                recycling.SetItem = (rect, i) =>
                {
                    dataSource.SetData(rect, i);

                    // The width is set and layout forced before reading Height, so the cached
                    // height matches the content at panel width.
                    rect.Width = Width;
                    rect.NeedsLayoutChildren = true;
                    rect.LayoutChildrenIfNeeded();

                    heights[i] = rect.Height;
                };

                recycling.CreateItem = () =>
                {
                    var rect = DataSource.CreateItem(scrollView.Content.transform);

                    // On size changed relayout
                    rect.SizeChanged += () =>
                    {
                        NeedsLayoutChildren = true;
                        scrollView.Active = true;
                        loadingView.Active = false;
                        recycling.ForceUpdateVisibility();
                    };
                    // Each item gets its own separator anchored to its bottom edge.
                    CreateSeparator(rect.transform, SeparatorAnchor.Bottom);

                    return rect;
                };
            }
        }

        public void UpdateItems()
        {
            // A count of zero shows the empty view and hides the scroll view.
            recycling.TotalItemCount = DataSource.GetItemCount();
            loadingView.Active = false;
            scrollView.Active = true;
            ShowEmptyView(recycling.TotalItemCount == 0);
            NeedsUpdateNavigation?.Invoke();
        }

        public void ForceClear()
        {
            // Only flags the recycler; the clearing itself happens inside RecyclingComponent.
            recycling.ClearIsNeeded = true;
        }

        protected override void Initialize()
        {
            base.Initialize();

            BackgroundColor = Colors.Design3.Background.Subtle;

            scrollView = CreateScrollView();
            // The list stays hidden, with the loading view over it, until data arrives or an item
            // resizes.
            scrollView.Active = false;
            recycling = AddComponent<RecyclingComponent>();
            recycling.ViewportRect = scrollView;
            // The range comes from summed heights; for example with heights 100 and 120 for items
            // 0 and 1, item 2 spans 220 to 220 plus its own height.
            recycling.GetItemVerticalRange = index =>
            {
                var top = TopByIndex(index);
                var bottom = top + GetItemHeight(index);
                return (top, bottom);
            };
            recycling.VisibleItemsChanged += () =>
            {
                NeedsLayoutChildren = true;
                NeedsUpdateNavigation?.Invoke();
            };
            recycling.ContentRect = scrollView.Content;
            recycling.StartPreloading = StartPreloadingRows;

            // The recycler's offset is forwarded together with LoadMoreRows to whoever handles
            // RequestMore.
            recycling.NeedsPreloadItems = offset => RequestMore?.Invoke(offset, LoadMoreRows);

            closeButton = ButtonFactory.Design3.Create(transform, "closeButton", ButtonStyles.Close.LargeDark, null, Resources.Load<Sprite>(CloseIconPath), sizeToContent: true);

            titleLabel = LabelFactory.Design3.Create(transform, "titleLabel", LabelStyles.Uppercase24, Colors.Design3.Text.Default);
            titleLabel.Height = 58;
            titleSeparator = CreateSeparator(transform);

            loadingView = Create<LoadingView>(transform, "loadingView");
            loadingView.SetPreferredSize();
            
            NeedsUpdateNavigation?.Invoke();
        }

        public void SetTitle(string title)
        {
            titleLabel.Text = title;
            // The label is trimmed to its text, so the relayout can centre it horizontally.
            titleLabel.TrimWidth();
            NeedsLayoutChildren = true;
        }

        public void SetEmptyView(string title, string description, string iconPath)
        {
            // Only stored: the model is applied when the empty view is first created, so an
            // existing empty view is not updated by later calls.
            emptyViewModel = new EmptyViewModel(title, description, iconPath);
        }

        private void ShowEmptyView(bool show)
        {
            // The empty view is created lazily, the first time it has to be shown.
            if (emptyView == null && show)
            {
                emptyView = Create<EmptyView>(transform, "emptyView");
                emptyView.Set(emptyViewModel);
            }

            if (emptyView != null)
            {
                emptyView.Active = show;
            }

            scrollView.Active = !show;
            NeedsLayoutChildren = true;
        }

        public void ShowErrorView()
        {
            if (errorView == null)
            {
                errorView = Create<ErrorScreenOverlayView>(transform, "errorView");
                // Retry shows the loading view and hides the error view; the list reappears only
                // after UpdateItems or an item resize.
                errorView.Retry = () =>
                {
                    RetryLoading?.Invoke();
                    loadingView.Active = true;
                    errorView.Active = false;
                    NeedsUpdateNavigation?.Invoke();
                };
            }

            scrollView.Active = false;
            errorView.Active = true;
            loadingView.Active = false;

            NeedsLayoutChildren = true;
            NeedsUpdateNavigation?.Invoke();
        }

        public Action RetryLoading { get; set; }

        public void OnClose(Action action)
        {
            closeButton.Action += action;
        }

        private static UIView CreateSeparator(Transform parent, SeparatorAnchor anchor = SeparatorAnchor.None)
        {
            var separator = Create<UIView>(parent, "separator");
            separator.Position = Vector2.zero;
            separator.Position = new Vector2();

            separator.Height = 2;
            separator.BackgroundColor = Colors.Design3.NonContextual.ElectricIndigo.Default;

            if (anchor != SeparatorAnchor.None)
            {
                // Top anchors to y=1 and Bottom to y=0; x anchors 0 to 1 stretch the line across
                // the parent, while None keeps default anchors for manual placement.
                var y = anchor == SeparatorAnchor.Top ? 1 : 0;

                separator.RectTransform.anchorMin = new Vector2(0, y);
                separator.RectTransform.anchorMax = new Vector2(1, y);
            }

            return separator;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            // Layout is skipped until the panel has a width.
            if (Width == 0)
                return;

            closeButton.Top = 24;
            closeButton.Right = Width - 24;
            titleLabel.CenterY = closeButton.CenterY;
            titleLabel.CenterX = Width * 0.5f;

            titleSeparator.Width = Width;
            titleSeparator.Left = 0;
            titleSeparator.Top = closeButton.Bottom + 24;

            scrollView.Width = Width;

            scrollView.Top = titleSeparator.Bottom;
            // The scroll view fills everything below the title separator.
            scrollView.Height = Height - scrollView.Top;

            scrollView.Content.Width = Width;

            // Visible items are stacked from the computed top of the first visible index, each
            // starting at the previous item's bottom, in the order the dictionary returns them.
            var list = recycling.VisibleItems.Values.ToList();

            var top = TopByIndex(recycling.FirstVisibleItem);

            foreach (var item in list)
            {
                item.Position = new Vector2(0, top);
                item.Width = Width;
                top = item.Bottom;
            }
                
            // Content height spans every item, using measured heights where known and the data
            // source's maximum height elsewhere.
            scrollView.Content.Height = Mathf.Max(top, TopByIndex(recycling.TotalItemCount));

            // The loading, error and empty overlays all cover exactly the scroll view's area.
            loadingView.Position = scrollView.Position;
            loadingView.Size = scrollView.Size;
            if (errorView != null)
            {
                errorView.Position = scrollView.Position;
                errorView.Size = scrollView.Size;
            }

            if (emptyView != null)
            {
                emptyView.Size = scrollView.Size;
                emptyView.Position = scrollView.Position;
            }
        }

        /// <summary>
        /// Sums the heights of all earlier items, so the cost grows with the index; for example
        /// TopByIndex(3) is h0+h1+h2.
        /// </summary>
        private float TopByIndex(int index)
        {
            var top = 0f;
            for (var i = 0; i < index; i++)
                top += GetItemHeight(i);
            return top;
        }

        private UIScrollView CreateScrollView()
        {
            var view = ScrollViewFactory.Create(transform);
            view.name = "scrollView";
            view.Viewport.MaskChildren = true;
            view.Horizontal = false;
            view.EnsureVisibleVerticalMargins = new Vector2(40, 40);
            Destroy(view.HorizontalScrollBar.gameObject);
            view.MovementType = ScrollRect.MovementType.Clamped;
            return view;
        }

        private float GetItemHeight(int index)
        {
            // A missing or non-positive cached height falls back to the data source's maximum
            // height for that index.
            return heights.ContainsKey(index) && heights[index] > 0
                ? heights[index]
                : dataSource.MaxItemHeight(index);
        }

        private Node GetCloseNode(UINavigation nav)
        {
            // The close button becomes the default focus target.
            var node = nav.Add(closeButton.ButtonComponent);
            nav.Default = node;
            return node;
        }

        public void UpdateNavigation(UINavigation nav)
        {
            // A null or disabled navigation leaves the previous links and subscription unchanged.
            if (nav == null || nav.enabled == false)
            {
                return;
            }

            // The handler moves to the new navigation, so the old one no longer triggers
            // scrolling.
            if (navigation != null)
            {
                navigation.FocusChanged -= OnFocusChanged;
            }

            navigation = nav;
            navigation.FocusChanged += OnFocusChanged;

            var close = GetCloseNode(nav);

            nav.Default = close;

            // In the error state only close and retry are linked, in both directions.
            if (errorView != null && errorView.Active)
            {
                var retry = nav.Add(errorView.ButtonComponent);
                close.Down(retry);
                retry.Up(close);

                return;
            }

            // Only visible items that implement IFilterSection take part; other list items get no
            // navigation links here.
            var filterSections = recycling.VisibleItems.Values
                .OfType<IFilterSection>()
                .ToList();

            var borderNodes = filterSections
                .Select(sect => sect.GetBorderNodes(nav))
                .ToList();

            if (borderNodes.Count == 0)
            {
                return;
            }

            // Down from close leads to the first section's top node.
            close.Down(borderNodes.First().Top);

            for (var i = 0; i < borderNodes.Count; i++)
            {
                // In each NavBox, the first entry is the previous section's bottom node, or close
                // for the first section; the third is the next section's top node, or null for the
                // last. The final argument is true only for the last section.
                filterSections[i].Navigation(nav, new Node.NavBox(
                        i > 0 ? borderNodes[i - 1].Bottom : close,
                            null,
                        i < borderNodes.Count - 1 ? borderNodes[i + 1].Top : null),
                    scrollView.Content.RectTransform,
                    i == borderNodes.Count - 1);
            }
        }

        private void OnFocusChanged()
        {
            if (navigation == null)
            {
                return;
            }

            // Walks up from the selected node's rect through ParentRect; the first visible item
            // found as an ancestor is scrolled into view.
            if (navigation.Selected != null && recycling.VisibleItems.Values.Count > 0)
            {
                foreach (var item in recycling.VisibleItems.Values)
                {
                    var parent = navigation.Selected.Rect;
                    while (parent != null)
                    {
                        parent = parent.ParentRect;
                        if (item == parent)
                        {
                            scrollView.EnsureVisible(item);
                            return;
                        }
                    }
                }
            }
        }
    }
}
