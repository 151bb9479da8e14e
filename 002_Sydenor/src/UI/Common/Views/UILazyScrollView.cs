/*
 * Vertical scroll view that builds its rows on demand: subclasses create each row in CreateItem.
 * UpdateList stacks the rows top to bottom with spacing and margins, adding new ones while the
 * content's bottom is near the visible area. It runs on every scroll change and on each layout,
 * and it grows Content.Height to the last shown row plus the bottom margin. Rows are hidden by
 * moving them far to the right rather than by removing them. EnsureVisible scrolls so that an
 * element and, if it fits, its whole row are in view.
 */
using System.Collections.Generic;
using System.Linq;
using PeldaRia.UI;
using PeldaRia.Utils;
using Sydenor.UI.Common.Content.ContainerViews;
using Sydenor.UI.StatusBar;
using UnityEngine;

namespace Sydenor.UI.Common.Views
{
    public abstract class UILazyScrollView<T> : UIScrollView where T : UIRect
    {
        /// <summary>
        /// New rows are created while the content bottom is within this distance of the viewport's
        /// bottom.
        /// </summary>
        private const float LoadingArea = 30; // [px]

        private readonly List<T> items = new List<T>();

        private float spacing;

        private Insets margins = Insets.zero;
        private bool enableUpdateItems = true;
        protected bool itemsVisible = true;

        protected abstract T CreateItem(int row);

        public Insets Margins
        {
            get { return margins; }
            set
            {
                margins = value;
                NeedsLayoutChildren = true;
            }
        }

        public float Spacing
        {
            get { return spacing; }
            set
            {
                spacing = value;
                NeedsLayoutChildren = true;
            }
        }

        protected override void Initialize()
        {
            base.Initialize();
            Horizontal = false;
            SetScrollbarThickness(0);
            // Every scroll movement can bring the bottom closer, so each one reruns the row check.
            OnValueChanged.AddListener(_ => UpdateList());
            // Extra room kept above and below an element that is scrolled into view.
            EnsureVisibleVerticalMargins = new Vector2(40, 40);
        }

        protected override void Start()
        {
            base.Start();
            // Requests a first layout, which populates the initial rows.
            NeedsLayoutChildren = true;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            if (Width <= 0 || Height <= 0)
            {
                // If we don't have a real size, skip the layout calculations
                return;
            }

            // Rows are created and stacked first; then every live row gets its horizontal place
            // and the full width.
            UpdateList();

            items.Where(item => !item.IsDestroyed())
                .ToList()
                .ForEach(item =>
                {
                    SetItemLeft(item);
                    item.Width = Width;
                });
        }

        /// <summary>
        /// When creating an item it is important to set its left when using this ScrollView
        /// since the left will be used to display/hide items.
        /// </summary>
        /// <param name="item"></param>
        protected void SetItemLeft(UIRect item)
        {
            // The status bar should always show on the left.
            if (item is StatusBarView)
            {
                item.Left = 0;
            }
            else if (item is DataContainerView element && element.EmptyContent)
            {
                // An offset this large puts the row outside the visible width while it keeps its
                // place in the list.
                item.Left = 8000;
            }
            else if (!itemsVisible)
            {
                item.Left = 8000;
            }
            else
            {
                item.Left = 0;
            }
        }

        protected T GetItem(int row)
        {
            // Returns null for a row that doesn't exist yet.
            return items.Count > row ? items[row] : default;
        }

        /// <summary>
        /// Ignored for a row beyond the list. Otherwise the old row's object is destroyed unless
        /// destroy is false, and the new row is attached to Content at the left margin.
        /// </summary>
        protected void ReplaceItem(T item, int row, bool destroy = true)
        {
            if (items.Count <= row)
            {
                return;
            }

            if (destroy)
            {
                Destroy(items[row].gameObject);
            }

            items[row] = item;
            item.Parent = Content.transform;
            item.Left = Margins.left;
        }

        /// <summary>
        /// Destroys and removes every row from the given index on; an empty list is left untouched.
        /// </summary>
        protected void Clear(int from = 0)
        {
            if (items.Count == 0)
            {
                return;
            }

            items.Skip(from).ToList().ForEach(item => Destroy(item.gameObject));
            items.RemoveRange(from, items.Count - from);
            NeedsLayoutChildren = true;
        }

        /// <summary>
        /// Does nothing when item isn't in the list; otherwise newItem is placed directly after it
        /// and a layout is requested.
        /// </summary>
        protected void InsertAfter(T item, T newItem)
        {
            var index = items.IndexOf(item);
            if (index < 0)
            {
                return;
            }

            items.Insert(index + 1, newItem);
            newItem.Parent = Content.transform;
            newItem.Left = 0;
            NeedsLayoutChildren = true;
        }

        protected List<T> GetItems()
        {
            // This is the live list itself, so changes made through it change which rows are laid
            // out.
            return items;
        }

        protected int ItemCount
        {
            get { return items.Count; }
        }

        /// <summary>
        /// Re-enabling requests a layout so the rows catch up with any scrolling that happened
        /// while updates were off.
        /// </summary>
        protected void EnableUpdateItems(bool enable)
        {
            if (enableUpdateItems == enable)
            {
                return;
            }

            enableUpdateItems = enable;
            if (enable)
            {
                NeedsLayoutChildren = true;
            }
        }

        protected bool AddItem(T item)
        {
            // A null item is rejected, which also ends UpdateList's creation loop when CreateItem
            // returns null.
            if (item == null)
            {
                return false;
            }

            items.Add(item);
            item.Parent = Content.transform;
            SetItemLeft(item);
            OnItemAdded(item);
            return true;
        }

        protected virtual void OnItemAdded(T item)
        {
        }

        private bool AddItem(int index)
        {
            return AddItem(CreateItem(index));
        }

        private bool ShouldLoadNext()
        {
            // For example, with a viewport 800 high and Content.Bottom at 820, 820 − 30 = 790 is
            // below 800, so another row is loaded.
            return Height > (Content.Bottom - LoadingArea);
        }

        public void ForceAddItem()
        {
            UpdateList(true);
        }

        private void UpdateList(bool forceAdd = false)
        {
            if (!enableUpdateItems)
            {
                return;
            }

            // Starting one spacing above the top margin puts the first row exactly at Margins.top.
            // With a top margin of 20 and spacing of 10, the first row sits at 20 and, if it is
            // 100 high, the next at 130.
            var offset = Margins.top - spacing;
            var heightSet = false;
            // Walks the existing rows first, then keeps creating rows while more are needed, or
            // once when forced. The loop stops as soon as a layout is pending.
            for (int i = 0; !NeedsLayoutChildren && (items.Count > i || (ShouldLoadNext() || forceAdd) && AddItem(i)); i++)
            {
                forceAdd = false;
                var item = items[i];
                item.Top = offset + Spacing;
                // Rows with no height or empty content don't advance the offset, so the next row
                // takes the same top.
                var showNext = item.Height > 0;

                if (item is DataContainerView element && element.EmptyContent)
                {
                    showNext = false;
                }

                if (showNext)
                {
                    offset = item.Bottom;
                    Content.Height = offset;
                    heightSet = true;
                }
            }

            // Applied only after a pass in which the loop has set Content.Height, so the bottom
            // margin is added once.
            if (heightSet)
            {
                Content.Height += Margins.bottom;
            }
        }

        /// <summary>
        /// The offset that shows the span start..end (widened by the margins before and after)
        /// in a viewport of the given size, moving as little as possible; true when it differs
        /// from the current offset.
        /// </summary>
        protected static bool NeedsAdjustContentOffset(float offset, float visible, float start, float end,
            Vector2 margins, out float newOffset)
        {
            // Example: offset 100, viewport 500 and span 300–700 with margins of 40 become
            // 260–740; 740 passes 600, so the new offset is 240.
            start -= margins.x;
            end += margins.y;
            newOffset = start < offset ? start : end > offset + visible ? end - visible : offset;
            return !Mathf.Approximately(newOffset, offset);
        }

        public override void EnsureVisible(UIRect item)
        {
            if (!item.TryGetPositionInParent(Content, out var itemPos))
            {
                return;
            }

            var itemRect = new Rect(itemPos, item.Size);

            // Walks up the element's parents to the nearest one that is a row of this list,
            // stopping at the scroll view itself.
            UIRect parentItem = null;
            var childParent = item.Parent;
            while (parentItem == null && childParent != null && childParent != transform)
            {
                parentItem = items.FirstOrDefault(x => x.transform == childParent);
                childParent = childParent.parent;
            }

            // First scrolls to show the whole row when it fits in the viewport, then adjusts for
            // the element itself, so the element wins when both can't be shown.
            if (parentItem != null && Height > parentItem.Height && NeedsAdjustContentOffset(ContentOffsetY, Height,
                parentItem.Top, parentItem.Bottom, EnsureVisibleVerticalMargins, out var larger))
            {
                ContentOffsetY = larger;
            }

            if (item != null && NeedsAdjustContentOffset(ContentOffsetY, Height, itemRect.yMin, itemRect.yMax,
                EnsureVisibleVerticalMargins, out var smaller))
            {
                ContentOffsetY = smaller;
            }
        }
    }
}
