/*
 * LazyTileList lays out one fixed-size slot per view model in a horizontal row and creates real
 * tiles only for the slots near the visible area. Reload rebuilds every slot as an empty
 * placeholder, and GeometryChanged then works out which slot indices fall inside the visible
 * range, loading or unloading each one. That range check runs again on layout changes, on
 * RefreshActive, and when the horizontal scroller of the observed ScrollView moves. `items` and
 * `sparseLoadedTiles` always have the same length and are indexed alike, and a slot counts as
 * loaded exactly when it lacks the out-of-bounds class.
 */
using System.Collections.Generic;
using System.Linq;
using Sydenor.Backend.ContentProvider.Model;
using Sydenor.UI.UIToolkit.Common.Elements.Tiles;
using UnityEngine;
using UnityEngine.UIElements;

namespace Sydenor.UI.UIToolkit.Common.Elements.Utils
{
    [UxmlElement]
    public partial class LazyTileList : VisualElement
    {
        public const string UssClassName = "lazy-tile-list";
        public const string ItemClassName = "lazy-tile-list__item";
        public const string OutOfBoundsItemClassName = "lazy-tile-list__item--out-of-bounds";
        public const string PlaceholderItemClassName = "lazy-tile-list__item--placeholder";

        [UxmlAttribute]
        public TileSizeType TileSize
        {
            get => tileSize;
            set
            {
                // Each layout setter returns early when the value has not changed, and otherwise
                // rebuilds every slot, so loaded tiles are discarded and created again.
                if (tileSize == value)
                {
                    return;
                }
                tileSize = value;
                Reload();
            }
        }

        [UxmlAttribute]
        public float Spacing
        {
            get => spacing;
            set
            {
                if (spacing == value)
                {
                    return;
                }
                spacing = value;
                Reload();
            }
        }

        [UxmlAttribute]
        public int OverdrawItems
        {
            get => overdrawItems;
            set
            {
                if (overdrawItems == value)
                {
                    return;
                }
                overdrawItems = value;
                Reload();
            }
        }

        /// <summary>
        /// Field initializers run before the constructor body, so the Reload call in the
        /// constructor already sees this spacing and overdraw.
        /// </summary>
        private float spacing = 16;
        
        /// <summary>
        /// Number of extra slots kept loaded on each side of the visible range.
        /// </summary>
        private int overdrawItems = 3;
        
        private List<BaseTileViewModel> Data { get; set; }

        public VisualElement RelativeRoot { get; set; }

        /// <summary>
        /// Only the horizontal scroller is watched. Setting a new view first detaches the handler
        /// from the old one, so there is never more than one subscription.
        /// </summary>
        public ScrollView ScrollViewToObserve
        {
            get => scrollViewToObserve;
            set
            {
                if (scrollViewToObserve == value)
                {
                    return;
                }
                if (scrollViewToObserve is not null)
                {
                    scrollViewToObserve.horizontalScroller.valueChanged -= OnScrollValueChanged;
                }
                scrollViewToObserve = value;
                if (scrollViewToObserve is not null)
                {
                    scrollViewToObserve.horizontalScroller.valueChanged += OnScrollValueChanged;
                }
            }
        }
        
        /// <summary>
        /// Slot containers, one per data entry, or four when there is no data.
        /// </summary>
        private readonly List<VisualElement> items = new List<VisualElement>();
        /// <summary>
        /// Tile created for each slot, or null while that slot is unloaded.
        /// </summary>
        private readonly List<Tile> sparseLoadedTiles = new List<Tile>();
        private TileSizeType tileSize;
        private ScrollView scrollViewToObserve;

        public LazyTileList()
        {
            AddToClassList(UssClassName);
            style.flexDirection = FlexDirection.Row;
            usageHints = UsageHints.DynamicTransform | UsageHints.GroupTransform;
            
            RegisterCallback<GeometryChangedEvent>(GeometryChanged);

            Reload();
        }

        public void ClearData()
        {
            Data = null;
            Reload();
        }

        public void SetData(List<BaseTileViewModel> data)
        {
            Data = data;
            Reload();
        }

        public void RefreshActive()
        {
            GeometryChanged(null);
        }

        protected void Reload()
        {
            Clear();
            items.Clear();
            sparseLoadedTiles.Clear();
            // With no data, four placeholder slots are created. They are not focusable and get no
            // submit handler.
            if (Data is null)
            {
                for (int i=0; i<4; i++)
                {
                    var item = CreateItem(i);
                    Add(item);
                    items.Add(item);
                    sparseLoadedTiles.Add(null);
                }
            }
            else
            {
                for (int index=0; index<Data.Count; index++)
                {
                    // A per-iteration copy of the index is captured so each submit handler refers
                    // to its own slot.
                    int i = index;
                    var item = CreateItem(i);
                    Add(item);
                    item.focusable = true;
                    items.Add(item);
                    sparseLoadedTiles.Add(null);
                    item.RegisterCallback<NavigationSubmitEvent>(e =>  
                    {
                        // A submit that bubbles up from inside the tile is ignored here. If the
                        // slot is unloaded, the null entry means nothing is invoked.
                        if (e.target != item)
                        {
                            return;
                        }
                        sparseLoadedTiles.ElementAtOrDefault(i)?.ClickAction?.Invoke();
                        e.StopPropagation();
                    });
                }
            }
            
            // After a rebuild every slot carries the out-of-bounds class, so this pass loads
            // exactly the visible ones.
            GeometryChanged(null);
        }

        private VisualElement CreateItem(int index)
        {
            VisualElement item = new VisualElement();
            item.AddToClassList(ItemClassName);
            // Slots start as unloaded placeholders. Their size comes from the view model, or from
            // the null case when there is no data, so the row keeps its full width before any tile
            // exists.
            item.AddToClassList(PlaceholderItemClassName);
            item.AddToClassList(OutOfBoundsItemClassName);
            item.name = $"Item-{index}";

            Vector2 itemSize = UitkTileAssets.GetTileSize(Data?.ElementAtOrDefault(index), tileSize);
            item.style.flexShrink = 0;
            item.style.width = itemSize.x;
            item.style.height = itemSize.y;
            item.style.marginRight = spacing;
            return item;
        }

        private void OnScrollValueChanged(float _)
        {
            GeometryChanged(null);
        }

        private void GeometryChanged(GeometryChangedEvent _)
        {
            if (!this.IsLayouted())
            {
                return;
            }
            
            VisualElement relativeRoot = RelativeRoot ?? GetRoot();
            Rect rect = this.ChangeCoordinatesTo(relativeRoot, contentRect);
            Vector2 rootSize = relativeRoot.contentRect.size;

            // The row's content rect is converted into the relative root's space, so a negative
            // xMin means the row has been scrolled left past the root's edge.
            float visibleMinX = -rect.xMin;
            float visibleMaxX = rootSize.x - rect.xMin;
            float width = tileSize.GetWidth();
            // The slot stride is tile width plus spacing. For example, with width 200, spacing 16,
            // overdraw 3, xMin -1000 and a root width of 1080, the visible span is 1000..2080 px,
            // the first index is floor(1000/216)-3 = 1 and the last is ceil(2080/216)+3 = 13. Only
            // the lower bound is clamped; the upper bound simply runs past the last slot.
            int minVisibleVisualElementIndex = Mathf.Max(Mathf.FloorToInt(visibleMinX / (width + spacing)) - overdrawItems, 0);
            int maxVisibleVisualElementIndex = Mathf.CeilToInt(visibleMaxX / (width + spacing)) + overdrawItems;
            
            for (int i=0;i<items.Count;i++)
            {
                bool shouldBeLoaded = i >= minVisibleVisualElementIndex && i <= maxVisibleVisualElementIndex;
                bool isLoaded = !items[i].ClassListContains(OutOfBoundsItemClassName);
                if ((!isLoaded) && shouldBeLoaded)
                {
                    LoadItem(i);
                }
                else if (isLoaded && (!shouldBeLoaded))
                {
                    UnloadItem(i);
                }
            }
        }

        private void LoadItem(int i)
        {
            VisualElement item = items[i];
            item.RemoveFromClassList(OutOfBoundsItemClassName);
            // Placeholder slots with no matching data lose only the out-of-bounds mark, so they
            // count as loaded but keep their placeholder styling.
            if ((Data is null) || i >= Data.Count)
            {
                return;
            }
            // The tile is stored at the same index as its slot, so the submit handler can find its
            // ClickAction.
            Tile tile = UitkTileAssets.CreateFromViewModel(Data[i], tileSize);
            item.RemoveFromClassList(PlaceholderItemClassName);
            item.Add(tile.Root);
            sparseLoadedTiles[i] = tile;
            tile.SetForContainerPlacement();
        }

        private void UnloadItem(int i)
        {
            VisualElement item = items[i];
            item.AddToClassList(OutOfBoundsItemClassName);
            item.AddToClassList(PlaceholderItemClassName);
            // Removing the tile's visuals and its reference lets the next GeometryChanged pass
            // create a fresh one.
            item.Clear();
            sparseLoadedTiles[i] = null;
        }

        private VisualElement GetRoot()
        {
            if (panel is null)
            {
                return null;
            }
            // Prefers the owning screen's root, falls back to the panel's visual tree, and gives
            // null when detached.
            return UitkScreen.GetScreen(panel)?.RootVisualElement ?? panel?.visualTree;
        }
    }
}
