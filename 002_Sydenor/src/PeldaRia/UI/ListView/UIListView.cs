/*
 * Computes the vertical layout of every header and row once in ReloadData. On each frame and
 * layout pass it creates items only for rows that overlap the viewport and recycles the rest.
 * Selection is kept by path in selectedPaths rather than on items, so an item that scrolls back in
 * gets its Selected state from the set. Headers are placed once per reload and are never recycled.
 * Data source calls follow a fixed order: GetItem, then the item is stored as visible, then
 * UpdateItem.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;

namespace PeldaRia.UI.ListView
{
    /// <summary>
    /// A vertical list of sections of rows whose items come from the DataSource. Only the rows within
    /// the viewport have items; an item scrolled out waits for reuse in GetRecycledItem.
    /// </summary>
    public class UIListView : UIScrollView, IListView
    {
        private readonly Dictionary<ListViewPath, UIListViewItem> visibleItems = new Dictionary<ListViewPath, UIListViewItem>();
        private readonly List<UIListViewItem> recycledItems = new List<UIListViewItem>();
        /// <summary>
        /// Every row's path, top and height in content coordinates, in section-then-row order.
        /// </summary>
        private readonly List<(ListViewPath Path, float Top, float Height)> rows = new List<(ListViewPath, float, float)>();
        /// <summary>
        /// AutoDestroy marks headers this view destroys on the next reload; the others are only
        /// dropped from the list.
        /// </summary>
        private readonly List<(UIRect Header, bool AutoDestroy)> headers = new List<(UIRect, bool)>();
        /// <summary>
        /// Survives scrolling, recycling and ReloadData; only the deselect methods clear it.
        /// </summary>
        private readonly HashSet<ListViewPath> selectedPaths = new HashSet<ListViewPath>();

        public IListViewDataSource DataSource { get; set; }

        public bool AllowsSelection { get; set; } = true;

        public bool AllowsMultipleSelection { get; set; }

        /// <summary>
        /// Called with the section and row of an item the user selected.
        /// </summary>
        public UnityEvent<int, int> OnItemSelected { get; } = new UnityEvent<int, int>();

        public UnityEvent OnVisibleItemsChanged { get; } = new UnityEvent();

        /// <summary>
        /// The live dictionary, not a copy, so changing it changes what this view believes is
        /// visible.
        /// </summary>
        public Dictionary<ListViewPath, UIListViewItem> VisibleItems => visibleItems;

        UIListViewItem[] IListView.VisibleItems => visibleItems.Values.ToArray();

        /// <summary>
        /// Sorted by section, then row, through ListViewPath's ordering.
        /// </summary>
        public IEnumerable<ListViewPath> SelectedPaths => selectedPaths.OrderBy(p => p);

        /// <summary>
        /// An item put aside for reuse with this id, or null; the caller sets it up for its row.
        /// </summary>
        public UIListViewItem GetRecycledItem(string recycleId)
        {
            var item = recycledItems.FirstOrDefault(i => i != null && i.RecycleId == recycleId);
            if (item != null)
            {
                recycledItems.Remove(item);
                item.Active = true;
            }
            return item;
        }

        public UIListViewItem GetVisibleItem(ListViewPath path) => visibleItems.TryGetValue(path, out var item) ? item : null;

        /// <summary>
        /// Searches visible items only, so an item that is recycled or not shown gives null.
        /// </summary>
        public ListViewPath? GetPath(UIListViewItem item)
        {
            foreach (var pair in visibleItems)
            {
                if (pair.Value == item)
                {
                    return pair.Key;
                }
            }
            return null;
        }

        public bool IsItemSelected(ListViewPath path) => selectedPaths.Contains(path);

        public void SelectItem(ListViewPath path)
        {
            if (!AllowsSelection)
            {
                return;
            }
            // Single selection clears every other path first, both in the set and on visible
            // items.
            if (!AllowsMultipleSelection)
            {
                DeselectAllItems();
            }
            // The path is kept even when its row is off screen, and its item picks up the state
            // when it appears. OnItemSelected is not raised here.
            selectedPaths.Add(path);
            if (visibleItems.TryGetValue(path, out var item))
            {
                item.Selected = true;
            }
        }

        public void DeselectItem(ListViewPath path)
        {
            selectedPaths.Remove(path);
            if (visibleItems.TryGetValue(path, out var item))
            {
                item.Selected = false;
            }
        }

        public void DeselectAllItems()
        {
            selectedPaths.Clear();
            foreach (var item in visibleItems.Values)
            {
                item.Selected = false;
            }
        }

        /// <summary>
        /// Scrolls so the row stands at the fraction of the viewport's height given by position.
        /// </summary>
        public void ScrollToPath(ListViewPath path, float position, bool animated)
        {
            var row = rows.FirstOrDefault(r => r.Path == path);
            // An unknown path yields the default tuple with height 0, so unknown paths and
            // zero-height rows are ignored.
            if (row.Height <= 0)
            {
                return;
            }
            // Example: row top 300, height 60, viewport 400 and position 0.5 give 300 + 30 - 200 =
            // 130, which puts the row's middle at the middle of the viewport.
            var offset = row.Top + row.Height / 2 - Viewport.Height * position;
            if (animated)
            {
                // The animated path clamps the offset to the scroll range and negates it, since
                // content moves up to scroll down.
                Content.SetPositionAnimated(new Vector2(Content.Left, -Mathf.Clamp(offset, 0, MaxContentOffset.y)));
            }
            else
            {
                ContentOffsetY = offset;
            }
            UpdateVisibleItems();
        }

        /// <summary>
        /// Asks the data source again for every section, row and header.
        /// </summary>
        public void ReloadData()
        {
            foreach (var item in visibleItems.Values)
            {
                Recycle(item);
            }
            visibleItems.Clear();
            // Only headers marked for auto-destroy are destroyed; the others are left to the data
            // source.
            foreach (var (header, autoDestroy) in headers)
            {
                if (header != null && autoDestroy)
                {
                    Destroy(header.gameObject);
                }
            }
            headers.Clear();
            rows.Clear();
            var top = 0f;
            if (DataSource != null)
            {
                // Section and row counts are asked for again on each loop test, so they should not
                // change during the reload.
                for (var section = 0; section < DataSource.GetSectionCount(this); section++)
                {
                    var headerHeight = DataSource.GetHeaderHeight(this, section);
                    var header = DataSource.GetHeader(this, section, out var autoDestroy);
                    if (header != null)
                    {
                        header.Parent = Content.transform;
                        header.Position = new Vector2(0, top);
                        header.Size = new Vector2(Width, headerHeight);
                        headers.Add((header, autoDestroy));
                    }
                    // Header height is added even when no header object is given, which reserves
                    // the space.
                    top += headerHeight;
                    for (var row = 0; row < DataSource.GetRowCount(this, section); row++)
                    {
                        var height = DataSource.GetItemHeight(this, section, row);
                        // Example: section 0 with a header of 40 and two rows of 50 puts the rows
                        // at 40 and 90, and section 1's header at 140.
                        rows.Add((new ListViewPath(section, row), top, height));
                        top += height;
                    }
                }
            }
            // Content is as tall as all headers and rows together, and as wide as the view.
            Content.Size = new Vector2(Width, top);
            UpdateVisibleItems();
        }

        protected override void Update()
        {
            base.Update();
            UpdateVisibleItems();
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            // Keeps content and visible items at the view's width after a resize; rows not shown
            // get the width when they are created.
            Content.Width = Width;
            foreach (var pair in visibleItems)
            {
                pair.Value.Width = Width;
            }
            UpdateVisibleItems();
        }

        public void UpdateVisibleItems()
        {
            if (DataSource == null)
            {
                return;
            }
            var from = ContentOffsetY;
            var to = from + Viewport.Height;
            var changed = false;
            // Keys are copied because entries are removed inside the loop.
            foreach (var path in visibleItems.Keys.ToList())
            {
                var row = rows.FirstOrDefault(r => r.Path == path);
                // A path no longer in rows looks up as height 0, so its item is recycled too.
                if (row.Height <= 0 || row.Top + row.Height < from || row.Top > to)
                {
                    Recycle(visibleItems[path]);
                    visibleItems.Remove(path);
                    changed = true;
                }
            }
            foreach (var row in rows)
            {
                if (row.Top + row.Height < from || row.Top > to || visibleItems.ContainsKey(row.Path))
                {
                    continue;
                }
                var item = DataSource.GetItem(this, row.Path.Section, row.Path.Row);
                if (item == null)
                {
                    continue;
                }
                item.Parent = Content.transform;
                item.Position = new Vector2(0, row.Top);
                item.Size = new Vector2(Width, row.Height);
                // Recycled items may carry an old state, so Selected is set from the set every
                // time.
                item.Selected = selectedPaths.Contains(row.Path);
                visibleItems[row.Path] = item;
                // Called after the item is stored, so the data source can already reach it through
                // GetVisibleItem.
                DataSource.UpdateItem(this, row.Path.Section, row.Path.Row);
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
            // Items flagged AutoDestroy that have no recycle id are destroyed instead of pooled.
            if (item.AutoDestroy && item.RecycleId == null)
            {
                Destroy(item.gameObject);
                return;
            }
            // All other items are hidden and wait for GetRecycledItem.
            item.Active = false;
            recycledItems.Add(item);
        }
    }
}
