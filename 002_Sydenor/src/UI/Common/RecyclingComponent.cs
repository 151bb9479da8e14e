/*
 * Keeps only the rows of a long vertical list that lie in or near the viewport as live UI items,
 * and parks the rest in a pool for reuse. The caller supplies item creation, binding and per-index
 * vertical ranges, and sets ViewportRect and TotalItemCount. Each Update compares the content's
 * offset in the viewport with the last one, and the sign of the change picks a walk direction.
 * UpdateVisibility then retires rows that fell out of range and adds rows in that direction.
 * NeedsPreloadItems fires once per item count when the visible rows come near the end.
 */
using System.Collections.Generic;
using UnityEngine;
using PeldaRia.UI;
using System;
using System.Linq;
using PeldaRia.Utils;

namespace Sydenor.UI.Common {
    public class RecyclingComponent : VerticalRecyclingComponent<UIRect> { }

    [RequireComponent(typeof(UIRect))]
    public class VerticalRecyclingComponent<T> : MonoBehaviour where T : UIRect {
        private readonly Stack<T> trashedItems = new Stack<T>();

        [Range(0, 1000)]
        public float ShowItemMargin = 200f;

        /// <summary>
        /// Starts at MaxValue, so the first Update sees a positive delta and walks downward from
        /// index 0.
        /// </summary>
        float oldPos = float.MaxValue;
        /// <summary>
        /// Index to live item; rebuilt in key order after each update so that the first and last
        /// entries are treated as the lowest and highest visible index.
        /// </summary>
        Dictionary<int, T> visibleItems = new Dictionary<int, T>();

        [Range(0, 100)]
        public int StartPreloading = 0;

        private bool forceUpdateVisibility = true;

        public Func<T> CreateItem { get; set; }
        public Action<T, int> SetItem;

        public Action VisibleItemsChanged;
        public Action<int> NeedsPreloadItems;

        public Func<int, (float, float)> GetItemVerticalRange;

        /// <summary>
        /// Only a real change of the count re-arms the preload request and forces a rebuild;
        /// assigning the same value does nothing.
        /// </summary>
        public int TotalItemCount {
            get => totalItemCount;
            set {
                if (totalItemCount != value) {
                    totalItemCount = value;
                    requestedLoadMore = false;
                    forceUpdateVisibility = true;
                }
            }
        }

        /// <summary>
        /// Yields 0 when nothing is visible, the default key of an empty entry.
        /// </summary>
        public int FirstVisibleItem => visibleItems.FirstOrDefault().Key;

        public Dictionary<int, T> VisibleItems => new(visibleItems);

        private UIRect viewportRect;
        public UIRect ViewportRect {
            get => viewportRect;
            set {
                viewportRect = value;
                // Every viewport resize clears all rows and rebuilds them at once.
                ViewportRect.SizeChanged += OnSizeChanged;
            }
        }

        public UIRect ContentRect { get; set; }

        float contentViewportDistance;

        private int totalItemCount;

        [SerializeField]
        private bool requestedLoadMore;
        /// <summary>
        /// Each update halves the sum of the old average and the current count, e.g. 0 then 10
        /// visible gives 5, then 7.5; it caps the pool in ReduceRecyclingPool.
        /// </summary>
        private float averageVisibleCount;

        void Awake() {
            ContentRect = GetComponent<UIRect>();
        }

        public bool ClearIsNeeded { get; set; }

        public void ForceUpdateVisibility() {
            forceUpdateVisibility = true;
        }

        protected void Update() {
            if (ClearIsNeeded) {
                ClearIsNeeded = false;
                Clear();
            }

            if (TotalItemCount <= 0 || ViewportRect == null || ViewportRect == null) {
                return;
            }

            // When the position lookup fails, the last known distance is kept and no scroll is
            // detected.
            if (ContentRect.TryGetPositionInParent(ViewportRect, out var localInScrollRect)) {
                contentViewportDistance = localInScrollRect.y;
            }

            var delta = oldPos - contentViewportDistance;

            var direction = Math.Sign(delta);

            // The last test keeps retrying while at most one row shows although more exist.
            var updateRequired = forceUpdateVisibility ||
                                 direction != 0 ||
                                 (visibleItems.Count <= 1 && TotalItemCount > 1);

            if (updateRequired) {
                UpdateVisibility(direction);
                averageVisibleCount = (averageVisibleCount + visibleItems.Count) * 0.5f;
                oldPos = contentViewportDistance;
                forceUpdateVisibility = false;
            }

        }

        private void Clear() {
            ClearVisibleItems();
            ReduceRecyclingPool();
            forceUpdateVisibility = true;
        }

        /// <summary>
        /// Pool first; CreateItem only when the pool is empty.
        /// </summary>
        private T GetItem() {
            return RecycleItem() ?? CreateItem?.Invoke();
        }

        private void UpdateVisibility(int direction) {
            if (direction == 0) direction = 1;

            var change = false;

            // Copied to a list because TrashItem removes entries from the dictionary being
            // filtered.
            visibleItems.ToList()
                .Where(kv => !IsItemVisible(kv.Key, ShowItemMargin, ShowItemMargin))
                .ForEach(kv => {
                    TrashItem(kv.Value, kv.Key);
                    change = true;
                });

            // E.g. visible {3,4,5}: going down starts at 6, going up at 2; with none visible it
            // starts at 0.
            var firstIndex = visibleItems.Count > 0
                ? direction > 0
                    ? visibleItems.LastOrDefault().Key + 1
                    : visibleItems.FirstOrDefault().Key - 1
                : 0;

            for (var i = firstIndex; i >= 0 && i < TotalItemCount; i += direction) {
                if (IsItemVisible(i, ShowItemMargin, ShowItemMargin)) {
                    var item = GetItem();
                    item.Active = true;

                    visibleItems.Add(i, item);

                    SetItem?.Invoke(item, i);

                    change = true;
                } else {
                    // Invisible rows are skipped until something changed; after that the first
                    // invisible row ends the walk.
                    if (change) break;
                }

            }

            visibleItems = visibleItems.OrderBy(kv => kv.Key).ToDictionary(kv => kv.Key, kv => kv.Value);

            if (change) {
                VisibleItemsChanged?.Invoke();
            }

            if (requestedLoadMore == false && FirstVisibleItem + visibleItems.Count > TotalItemCount - StartPreloading) {
                requestedLoadMore = true;
                NeedsPreloadItems?.Invoke(TotalItemCount);
            }
        }

        private bool IsItemVisible(int index, float upperMargin = 0, float lowerMargin = 0) {
            if (index < 0) {
                return false;
            }

            // Visible when either edge lies between -(distance + margin) and Height + margin -
            // distance; e.g. distance 0, margin 200, Height 600 accepts a top edge of 700.
            var (topEdgeOfItemInContent, bottomEdgeOfItemInContent) = GetItemVerticalRange(index);

            var upperBoundaryOfViewportInContent = contentViewportDistance + upperMargin;

            var lowerBoundaryOfViewportInContent = ViewportRect.Height + lowerMargin - contentViewportDistance;

            return (upperBoundaryOfViewportInContent + topEdgeOfItemInContent > 0 && lowerBoundaryOfViewportInContent > topEdgeOfItemInContent) ||
                   (upperBoundaryOfViewportInContent + bottomEdgeOfItemInContent > 0 && lowerBoundaryOfViewportInContent > bottomEdgeOfItemInContent);
        }

        private void OnSizeChanged() {
            Clear();
            UpdateVisibility(1);
        }

        private T RecycleItem() {
            if (trashedItems.Count <= 0) return null;

            var item = trashedItems.Pop();
            item.Active = true;

            return item;
        }

        private void TrashItem(T item, int index) {
            item.Active = false;
            trashedItems.Push(item);

            visibleItems.Remove(index);
        }

        private void ClearVisibleItems() {
            visibleItems.ToList().ForEach(kv => TrashItem(kv.Value, kv.Key));
            visibleItems.Clear();
        }

        private void ReduceRecyclingPool() {
            var maxRecycleAmount = Mathf.CeilToInt(averageVisibleCount);

            // E.g. an average of 7.5 keeps 8 pooled items and destroys the rest.
            while (trashedItems.Count > maxRecycleAmount) {
                Destroy(trashedItems.Pop().gameObject);
            }
        }
    }
}
