/*
 * Lays out fixed-size tiles in a wrapping grid on a vertical recycling component that holds the
 * currently visible tiles by index. The data source creates and fills tiles through delegates
 * wired in the DataSource setter, so Initialize must already have created the recycling component.
 * The column count comes from the current Width and the tile width. Both the vertical ranges given
 * to recycling and the tile positions in LayoutChildren derive rows from that count. Preloading
 * asks for more data through RequestMore in multiples of whole rows, and the grid also builds
 * directional navigation links between its visible tiles.
 */
using PeldaRia.UI;
using PeldaRia.Utils;
using Sydenor.UI.Common.Content.Layouts;
using Sydenor.UI.Common.Content.SwimLane;
using System;
using System.Collections.Generic;
using System.Linq;
using Sydenor.UI.Common.Navigation;
using Unity.VisualScripting;
using UnityEngine;

namespace Sydenor.UI.Common.Views.GridView
{
    public class GridView : UIRect, INavigable
    {
        //Called when RecyclingComponent needs more data from backend. The parameters are the current offset and the amount of data to load
        public Action<int, int> RequestMore;
        public Action HeightChanged;

        private GridRecyclingComponent recycling;
        private IGridViewDataSource dataSource;

        /// <summary>
        /// Gap in pixels, used both between rows and between columns.
        /// </summary>
        private const float VerticalSpacing = 24f;

        /// <summary>
        /// Counted in rows, and turned into item counts by multiplying with the current column
        /// count.
        /// </summary>
        [SerializeField] [Range(0, 10)] private int startPreloadingRows = 3;
        [SerializeField] [Range(0, 10)] private int loadMoreRows = 5;

        public UIRect ViewPortRect
        {
            get => recycling.ViewportRect;
            set => recycling.ViewportRect = value;
        }

        private Vector2 TileSize => DataSource.TileSize();

        public UIRect ViewPort
        {
            set => recycling.ViewportRect = value;
        }

        public Action<TileContainerView> OnTileCreate { get; set; }

        public IGridViewDataSource DataSource
        {
            get => dataSource;
            set
            {
                // Wires the recycling component to fill tiles through SetData and to create them
                // under this transform, so this must happen after Initialize.
                dataSource = value;
                recycling.SetItem = dataSource.SetData;
                recycling.CreateItem = () => (TileContainerView)DataSource.CreateItem(transform);
            }
        }

        public List<TileContainerView> VisibleItems => recycling.VisibleItems.Values.ToList();

        public void UpdateDataCount()
        {
            // Must be called after the data changes so the recycling component knows the new
            // total.
            recycling.TotalItemCount = DataSource.GetItemCount();
        }

        public void Clear()
        {
            // Only sets a flag; the recycling component performs the clear itself.
            recycling.ClearIsNeeded = true;
        }

        protected override void Initialize()
        {
            base.Initialize();

            LayoutChildrenMode = LayoutChildrenModeType.Width;
            recycling = AddComponent<GridRecyclingComponent>();
            // Range is derived from the row: for index 7 with 3 columns and 400 px tiles, row 2
            // gives top 2 × 424 = 848 and bottom 1248.
            recycling.GetItemVerticalRange = index =>
            {
                var maxItemHeight = DataSource.TileSize().y;
                var top = GetRow(index) * (maxItemHeight + VerticalSpacing);
                var bottom = top + maxItemHeight;
                return (top, bottom);
            };
            // A change in which tiles are alive needs new positions and new navigation links.
            recycling.VisibleItemsChanged += () =>
            {
                NeedsLayoutChildren = true;
                NeedsNavigationUpdate?.Invoke();
            };
        }

        protected override void Start()
        {
            // Example: with 3 columns and the default 5 rows, each request asks for 15 more items
            // from the given offset, and preloading starts at 3 × 3 = 9 items.
            recycling.NeedsPreloadItems =
                offset => RequestMore?.Invoke(offset, Columns() * loadMoreRows);
                recycling.StartPreloading = Columns() * startPreloadingRows;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            if (Width == 0)
            {
                return;
            }

            // Tiles are placed in the order the visible-items dictionary yields them, starting at
            // the row of the first visible item.
            var items = recycling.VisibleItems.Values.ToList();
            if (items.Count == 0)
            {
                return;
            }

            var columns = Columns();
            if (columns == 0)
            {
                return;
            }

            var tileWidth = TileSize.x;
            var maxItemHeight = TileSize.y;

            // For example, 7 visible tiles in 3 columns give 3 rows, the last holding one tile.
            var rows = Mathf.CeilToInt((float)items.Count / columns);

            for (var currRow = 0; currRow < rows; currRow++)
            {
                var itemOnRow = Mathf.Min(columns, items.Count - currRow * columns);
                var top = (GetRow(recycling.FirstVisibleItem) + currRow) *
                          (maxItemHeight + VerticalSpacing);
                for (var currCol = 0; currCol < itemOnRow; currCol++)
                {
                    var item = items[currRow * columns + currCol];
                    item.Position = new Vector2(currCol * (tileWidth + VerticalSpacing), top);
                }
            }

            // The height covers the lowest tile plus 80 px below it, and setting it raises
            // HeightChanged.
            SetHeight(GetLowestItemBottom() + 80);
        }

        /// <summary>
        /// Fits as many tile-plus-gap steps as possible, then drops the trailing gap. With maxWidth
        /// 1000 and 300 px tiles the loop ends at 972, giving a width of 948 and three columns.
        /// </summary>
        public float SetPreferredWidth(float maxWidth)
        {
            float width = 0;
            while(width + TileSize.x <= maxWidth)
            {
                width += TileSize.x + VerticalSpacing;
            }

            Width = width - VerticalSpacing;
            return Width;
        }

        public System.Action NeedsNavigationUpdate { get; set; }

        private void OnSizeChanged()
        {
            var columns = Columns();
            if (columns <= 0 || recycling == null)
            {
                return;
            }

            // The column count may change with size, so the preload threshold is refreshed. Each
            // visible tile's row and column are recomputed from its index, e.g. index 7 in 3
            // columns is row 2, column 1.
            recycling.StartPreloading = columns * startPreloadingRows;

            if (recycling.VisibleItems.Count > 0)
            {
                recycling.VisibleItems.ForEach(kv => dataSource
                    .SetAnalytics(kv.Value, kv.Key / columns, kv.Key % columns));
            }
        }

        protected override void OnRectTransformDimensionsChange()
        {
            base.OnRectTransformDimensionsChange();
            // Skipped until a data source exists, since counting columns reads its tile size.
            if (RectTransform == null || dataSource == null)
            {
                return;
            }

            OnSizeChanged();
        }

        /// <summary>
        /// Takes the floor of Width over tile plus gap, then adds one when the remainder still fits
        /// a tile, because the last column needs no trailing gap. Width 948 with 300 px tiles: 948
        /// / 324 gives 2, and 948 − 624 = 324 ≥ 300, so 3. Returns 0 for a non-positive tile width.
        /// </summary>
        private float GetRatio()
        {
            var itemWidth = TileSize.x;
            if (itemWidth <= 0)
            {
                return 0;
            }

            var itemTotalSize = itemWidth + VerticalSpacing;

            var wholeDivide = (int)(Width / itemTotalSize);
            if ((Width - (wholeDivide * itemWidth + (wholeDivide - 1) * VerticalSpacing)) >= itemWidth)
            {
                wholeDivide++;
            }

            return wholeDivide;
        }

        private int Columns()
        {
            return Mathf.FloorToInt(GetRatio());
        }

        private int GetRow(int index)
        {
            return Mathf.FloorToInt(index / (float)Columns());
        }


        /// <summary>
        /// Groups active visible tiles into rows by their position in that list and registers each
        /// with navigation; tiles whose node comes back empty are left out.
        /// </summary>
        private List<List<Node>> GetNodes(UINavigation navigation)
        {
            var result = new List<List<Node>>();

            var items = recycling.VisibleItems.Values.NotNull()
                .Where(tile => tile.Active)
                .ToList();

            for (int i = 0; i < items.Count; i++)
            {
                var item = items[i];
                var row = GetRow(i);
                var node = navigation.Add(item.SelectableComponent);
                if (node)
                {
                    if (result.Count <= row)
                    {
                        result.Add(new List<Node>());
                    }
                    result[row].Add(node);
                }
            }

            return result.NotNull().ToList();
        }

        private void SetHeight(float height)
        {
            Height = height;
            HeightChanged?.Invoke();
        }

        public void ToggleVisibility(bool visible)
        {
            VisibleItems.ForEach(item => item.Active = visible);
        }

        /// <summary>
        /// Returns an empty box when no tile is navigable. Otherwise it returns the corner nodes,
        /// the first row and the first column that surrounding views connect to.
        /// </summary>
        public Node.NavBox GetBorderNodes(UINavigation navigation)
        {
            var nodes = GetNodes(navigation);
            if (nodes.Count == 0 || nodes[0].Count == 0)
            {
                return new Node.NavBox();
            }

            var firstChild = nodes[0][0];
            var lastInFirstRow = nodes[0].Last();
            var lastChild = nodes.Last().First();
            var firstInFirstRow = nodes[0].First();
            var col = nodes.Select(row => row.First()).ToList();
            return new Node.NavBox(firstChild, lastInFirstRow, lastChild, firstInFirstRow, null, null, null, null,
                null, nodes[0], null, null, col);
        }

        public void Navigation(UINavigation navigation, Node.NavBox surroundings)
        {
            var nodes = GetNodes(navigation);
            var all = nodes.SelectMany(list => list).ToList();
            if (nodes.Count == 0 || nodes[0].Count == 0)
            {
                return;
            }
            for (int row = 0; row < nodes.Count; row++)
            {
                for (int col = 0; col < nodes[row].Count; col++)
                {
                    // Each node first links to its nearest neighbours among all grid nodes, then
                    // edge nodes are linked outward.
                    nodes[row][col]
                        .Left(all, false)
                        .Right(all, false)
                        .Up(all, false)
                        .Down(all, false);

                    if (col == 0)
                    {
                        nodes[row][col].Left(surroundings.LeftRect, 0.5f);
                    }

                    if (row == 0)
                    {
                        nodes[row][col].Up(surroundings.TopRect, 0.5f);
                    }

                    // A node with nothing below it, whether in the last row or above a shorter
                    // row, links down to the surrounding bottom area.
                    if (row >= nodes.Count - 1 || nodes[row + 1].Count <= col)
                    {
                        nodes[row][col].Down(surroundings.BottomRect, 0.5f);
                    }
                }
            }
        }

        private class GridRecyclingComponent : VerticalRecyclingComponent<TileContainerView>
        {
        }
    }
}
