/*
 * A virtualised tile grid. Every model gets a fixed-size placeholder slot in a wrapping row
 * layout, but a tile is created only while its slot's row is near the visible area, and tiles that
 * move away are removed again. RefreshVisible recomputes the visible row range on geometry
 * changes, on vertical scrolling of the observed ScrollView and after data changes, then loads or
 * unloads each slot that crossed the range. Changing TileSize or Spacing rebuilds every slot.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Sydenor.Backend.ContentProvider.Model;
using Sydenor.UI.UIToolkit.Common.Elements.Tiles;
using UnityEngine;
using UnityEngine.UIElements;

namespace Sydenor.UI.UIToolkit.Common.Elements.Utils
{
    /// <summary>
    /// Tiles in rows that wrap at the element's width, loaded only while their row is within the
    /// observed vertical scroll view (plus OverdrawRows above and below); the other slots stay empty
    /// placeholders of the tile size.
    /// </summary>
    [UxmlElement]
    public partial class LazyTileGrid : VisualElement
    {
        public const string UssClassName = "lazy-tile-grid";
        public const string ItemClassName = "lazy-tile-grid__item";
        public const string OutOfBoundsItemClassName = "lazy-tile-grid__item--out-of-bounds";
        public const string PlaceholderItemClassName = "lazy-tile-grid__item--placeholder";

        [UxmlAttribute]
        public TileSizeType TileSize
        {
            get => tileSize;
            set
            {
                // Reload only on a real change, since it discards every loaded tile.
                if (tileSize == value)
                    return;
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
                    return;
                spacing = value;
                Reload();
            }
        }

        [UxmlAttribute]
        public int OverdrawRows { get; set; } = 2;

        /// <summary>
        /// Element whose coordinate space and height define the visible area; when null, the
        /// screen's root element or the panel's visual tree is used.
        /// </summary>
        public VisualElement RelativeRoot { get; set; }

        /// <summary>
        /// Runs for each tile as it is loaded into its slot.
        /// </summary>
        public Action<Tile, BaseTileViewModel> OnTileLoaded { get; set; }

        /// <summary>
        /// Runs first on a tile click; returning true stops the tile's own click action.
        /// </summary>
        public Func<Tile, BaseTileViewModel, bool> OnTileClicked { get; set; }

        /// <summary>
        /// A new list of only the loaded tiles, in slot order; its indexes do not match data
        /// indexes.
        /// </summary>
        public List<Tile> LoadedTiles => sparseLoadedTiles.Where(t => t != null).ToList();

        public ScrollView ScrollViewToObserve
        {
            get => scrollViewToObserve;
            set
            {
                // The scroll subscription moves from the old view to the new one, so only one view
                // drives refreshes; assigning a view does not refresh by itself.
                if (scrollViewToObserve == value)
                    return;
                if (scrollViewToObserve is not null)
                    scrollViewToObserve.verticalScroller.valueChanged -= OnScrollValueChanged;
                scrollViewToObserve = value;
                if (scrollViewToObserve is not null)
                    scrollViewToObserve.verticalScroller.valueChanged += OnScrollValueChanged;
            }
        }

        /// <summary>
        /// data, items and sparseLoadedTiles stay index-aligned: slot i shows data[i] in items[i],
        /// and its tile, if loaded, is sparseLoadedTiles[i], otherwise null.
        /// </summary>
        private readonly List<BaseTileViewModel> data = new List<BaseTileViewModel>();
        private readonly List<VisualElement> items = new List<VisualElement>();
        private readonly List<Tile> sparseLoadedTiles = new List<Tile>();
        private TileSizeType tileSize;
        private float spacing = 16;
        private ScrollView scrollViewToObserve;

        public LazyTileGrid()
        {
            AddToClassList(UssClassName);
            style.flexDirection = FlexDirection.Row;
            style.flexWrap = Wrap.Wrap;
            // A change in width alters the column count, and a change in position alters which
            // rows are visible.
            RegisterCallback<GeometryChangedEvent>(_ => RefreshVisible());
        }

        public void SetData(IEnumerable<BaseTileViewModel> models)
        {
            data.Clear();
            data.AddRange(models);
            Reload();
        }

        /// <summary>
        /// Appends slots for the new models and keeps the tiles already loaded.
        /// </summary>
        public void AddData(IEnumerable<BaseTileViewModel> models)
        {
            foreach (var model in models)
            {
                data.Add(model);
                // AddItem reads data[data.Count - 1], so each model must be in data before its
                // slot is created.
                AddItem(data.Count - 1);
            }

            RefreshVisible();
        }

        private void Reload()
        {
            // Removing the slot elements also removes any loaded tile roots inside them.
            Clear();
            items.Clear();
            sparseLoadedTiles.Clear();
            for (var i = 0; i < data.Count; i++)
                AddItem(i);
            RefreshVisible();
        }

        private void AddItem(int index)
        {
            var item = new VisualElement { name = $"Item-{index}", focusable = true };
            item.AddToClassList(ItemClassName);
            item.AddToClassList(PlaceholderItemClassName);
            // New slots start unloaded; the out-of-bounds class is the loaded flag that
            // RefreshVisible reads.
            item.AddToClassList(OutOfBoundsItemClassName);
            // The size is fixed up front from the model and tile size, so loading or unloading a
            // tile never shifts the layout.
            var size = UitkTileAssets.GetTileSize(data[index], tileSize);
            item.style.flexShrink = 0;
            item.style.width = size.x;
            item.style.height = size.y;
            item.style.marginRight = spacing;
            item.style.marginBottom = spacing;
            // Submit on a focused slot runs the loaded tile's wrapped click action. Events aimed
            // at children are ignored, and an unloaded slot does nothing. The captured index stays
            // valid because slots are only appended or fully rebuilt.
            item.RegisterCallback<NavigationSubmitEvent>(e =>
            {
                if (e.target != item)
                    return;
                sparseLoadedTiles.ElementAtOrDefault(index)?.ClickAction?.Invoke();
                e.StopPropagation();
            });
            Add(item);
            items.Add(item);
            sparseLoadedTiles.Add(null);
        }

        private void OnScrollValueChanged(float _) => RefreshVisible();

        private void RefreshVisible()
        {
            // Before the first layout, sizes are unknown; the next GeometryChangedEvent retries.
            if (!this.IsLayouted() || items.Count == 0)
                return;

            var root = RelativeRoot ?? (panel != null ? UitkScreen.GetScreen(panel)?.RootVisualElement ?? panel.visualTree : null);
            if (root == null)
                return;

            // The grid's content rect in root coordinates; yMin is negative by how far the grid's
            // top lies above the root.
            var rect = this.ChangeCoordinatesTo(root, contentRect);
            var slotWidth = tileSize.GetWidth() + spacing;
            var rowHeight = tileSize.GetHeight() + spacing;
            // Every slot is assumed to be the tile size's width plus spacing. n tiles fit when n *
            // width + (n - 1) * spacing <= content width, so spacing is added once. With width
            // 1000, spacing 16 and tile width 300: floor(1016 / 316) = 3, never fewer than 1.
            var columns = Mathf.Max(1, Mathf.FloorToInt((contentRect.width + spacing) / slotWidth));
            // Rows in view, in this element's own coordinates.
            var minRow = Mathf.FloorToInt(-rect.yMin / rowHeight) - OverdrawRows;
            // Example with yMin -700, row height 316, root height 1080 and overdraw 2: minRow =
            // floor(700 / 316) - 2 = 0, maxRow = ceil(1780 / 316) + 2 = 8.
            var maxRow = Mathf.CeilToInt((root.contentRect.height - rect.yMin) / rowHeight) + OverdrawRows;

            for (var i = 0; i < items.Count; i++)
            {
                var row = i / columns;
                var shouldBeLoaded = row >= minRow && row <= maxRow;
                var isLoaded = !items[i].ClassListContains(OutOfBoundsItemClassName);
                // Only slots crossing the range boundary change, so scrolling by one row loads and
                // unloads about one row of tiles.
                if (shouldBeLoaded && !isLoaded)
                    LoadItem(i);
                else if (!shouldBeLoaded && isLoaded)
                    UnloadItem(i);
            }
        }

        private void LoadItem(int i)
        {
            var item = items[i];
            var model = data[i];
            item.RemoveFromClassList(OutOfBoundsItemClassName);
            item.RemoveFromClassList(PlaceholderItemClassName);
            var tile = UitkTileAssets.CreateFromViewModel(model, tileSize);
            // The tile's own action is captured and wrapped, so OnTileClicked runs first; true
            // suppresses the original, while false or no handler lets it run.
            var tileAction = tile.ClickAction;
            tile.ClickAction = () =>
            {
                if (OnTileClicked?.Invoke(tile, model) != true)
                    tileAction?.Invoke();
            };
            item.Add(tile.Root);
            sparseLoadedTiles[i] = tile;
            tile.SetForContainerPlacement();
            // Runs on every load, so a tile that scrolls out and back in is reported again as a
            // new tile instance.
            OnTileLoaded?.Invoke(tile, model);
        }

        private void UnloadItem(int i)
        {
            var item = items[i];
            item.AddToClassList(OutOfBoundsItemClassName);
            item.AddToClassList(PlaceholderItemClassName);
            // Only the tile's content goes; the sized slot stays, so the layout does not change.
            item.Clear();
            sparseLoadedTiles[i] = null;
        }
    }
}
