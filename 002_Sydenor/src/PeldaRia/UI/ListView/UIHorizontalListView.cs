/*
 * Lays items out side by side from the widths the data source gives in ReloadData. Every frame and
 * layout pass, it adds the items whose column overlaps the viewport and recycles those that left
 * it. Recycled items are hidden, not destroyed, and a data source can take them back through
 * GetRecycledItem. OnVisibleItemsChanged fires only when the set of shown items changes.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;

namespace PeldaRia.UI.ListView
{
    /// <summary>
    /// A row of items from the DataSource, scrolled sideways, starting LeftMargin from the left. Only the
    /// items within the viewport exist; an item scrolled out waits for reuse in GetRecycledItem.
    /// </summary>
    public class UIHorizontalListView : UIScrollView, IListView
    {
        /// <summary>
        /// Sorted by index, so VisibleItems lists items from left to right.
        /// </summary>
        private readonly SortedDictionary<int, UIListViewItem> visibleItems = new SortedDictionary<int, UIListViewItem>();
        private readonly List<UIListViewItem> recycledItems = new List<UIListViewItem>();
        /// <summary>
        /// The precomputed left edge and width of every item, indexed like the data source.
        /// </summary>
        private readonly List<(float Left, float Width)> columns = new List<(float, float)>();

        public IHorizontalListViewDataSource DataSource { get; set; }

        public float LeftMargin { get; set; }

        public UnityEvent OnVisibleItemsChanged { get; } = new UnityEvent();

        public UIListViewItem[] VisibleItems => visibleItems.Values.ToArray();

        public UIListViewItem GetRecycledItem(string recycleId)
        {
            // Null entries are skipped.
            var item = recycledItems.FirstOrDefault(i => i != null && i.RecycleId == recycleId);
            if (item != null)
            {
                recycledItems.Remove(item);
                item.Active = true;
            }
            return item;
        }

        public void ReloadData()
        {
            foreach (var item in visibleItems.Values)
            {
                Recycle(item);
            }
            visibleItems.Clear();
            columns.Clear();
            // Example: LeftMargin 20 and widths 100 and 150 give columns (20,100) and (120,150)
            // and a content width of 270; no right margin is added.
            var left = LeftMargin;
            // Without a data source the list is empty and the content width is just LeftMargin.
            var count = DataSource?.GetItemCount(this) ?? 0;
            for (var i = 0; i < count; i++)
            {
                var width = DataSource.GetItemWidth(this, i);
                columns.Add((left, width));
                left += width;
            }
            Content.Size = new Vector2(left, Height);
            UpdateVisibleItems();
        }

        protected override void Initialize()
        {
            base.Initialize();
            Horizontal = true;
            Vertical = false;
        }

        protected override void Update()
        {
            base.Update();
            // Runs every frame, so scrolling alone brings items in and out.
            UpdateVisibleItems();
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            Content.Height = Height;
            UpdateVisibleItems();
        }

        private void UpdateVisibleItems()
        {
            if (DataSource == null)
            {
                return;
            }
            var from = ContentOffsetX;
            var to = from + Viewport.Width;
            var changed = false;
            // Keys are copied because entries are removed during the loop; indices past the new
            // column count are dropped too.
            foreach (var index in visibleItems.Keys.ToList())
            {
                // An item stays while its column touches [from, to]; touching an edge counts as
                // visible.
                if (index >= columns.Count || columns[index].Left + columns[index].Width < from || columns[index].Left > to)
                {
                    Recycle(visibleItems[index]);
                    visibleItems.Remove(index);
                    changed = true;
                }
            }
            for (var i = 0; i < columns.Count; i++)
            {
                if (columns[i].Left + columns[i].Width < from || columns[i].Left > to || visibleItems.ContainsKey(i))
                {
                    continue;
                }
                var item = DataSource.GetItem(this, i);
                // A null item leaves the column empty for now; it is asked for again on the next
                // update.
                if (item == null)
                {
                    continue;
                }
                item.Parent = Content.transform;
                item.Position = new Vector2(columns[i].Left, 0);
                item.Size = new Vector2(columns[i].Width, Height);
                visibleItems[i] = item;
                changed = true;
            }
            if (changed)
            {
                OnVisibleItemsChanged.Invoke();
            }
        }

        private void Recycle(UIListViewItem item)
        {
            if (item == null)
            {
                return;
            }
            // Hidden rather than destroyed, so GetRecycledItem can reuse it.
            item.Active = false;
            recycledItems.Add(item);
        }
    }
}
