/*
 * Shows a composite container's tile children as a vertically recycled grid. The column count
 * comes from how many tiles of the presentation style's size fit across the horizontal space. The
 * recycling component creates, fills and positions only the tiles near the viewport. When the
 * recycler asks for preloading, more data is requested in whole rows: token paging if the last
 * tile carried a recommendation id, offset paging otherwise. LayoutChildren places the visible
 * tiles row by row and sets the view's height. The navigation methods group the visible tiles into
 * rows of nodes and link them to each other, to an optional info button above them and to the
 * surrounding rects.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Sydenor.Backend.ContentProvider;
using Sydenor.Backend.ContentProvider.Container;
using Sydenor.Backend.ContentProvider.LoadMore;
using Sydenor.Backend.Sys;
using Sydenor.UI.Common.Content.SwimLane;
using Sydenor.UI.Common.Factories;
using Sydenor.UI.Common.Navigation;
using Sydenor.UI.Workout.Common;
using PeldaRia.UI;
using PeldaRia.Utils.Threading;
using Unity.VisualScripting;
using UnityEngine;
using UnityEngine.UI;

namespace Sydenor.UI.Common.Content.ContainerViews
{
    public class GridContainerView : CompositeDataContainerView<GridContainer, ITileContainer>
    {
        /// <summary>
        /// Only closes the generic recycler over TileContainerView; it adds no members.
        /// </summary>
        private class GridRecyclingComponent : VerticalRecyclingComponent<TileContainerView>
        {
        }

        #region Variables
        
        /// <summary>
        /// Rows of tiles to preload, multiplied by the current column count in Start and
        /// OnSizeChanged. For example, 4 columns times 3 rows gives 12 items.
        /// </summary>
        [SerializeField, Range(0, 10)]
        private int startPreloadingRows = 3;
        /// <summary>
        /// Rows requested per load-more call. With 4 columns and the default 5 rows, each request
        /// asks for 20 items.
        /// </summary>
        [SerializeField, Range(0, 10)]
        private int loadMoreRows = 5;
        
        /// <summary>
        /// Tiles picked in edit mode, unique by Address. Selecting adds a tile only if no entry has
        /// an equal address, and deselecting removes every entry with that address.
        /// </summary>
        private readonly List<ITileContainer> editedTiles = new();
        
        // Used for GridContainer with the TokenRecommendationGroupProps.
        // Tokens are recommendation id, that is why we save last seen propts and id, 
        // and use it when we are loading more.
        private string recommendationId = string.Empty;

        private GridRecyclingComponent recycling;
        private bool editMode;
        private UIIconButton infoButton;

        #endregion
        
        #region UI Construction
        
        private const float verticalSpacing = 24;
        private const float horizontalSpacing = 24;
        private Vector2 tileSize;    // Size of tiles without spacing.

        /// <summary>
        /// Whole tiles per row from GetRatio; this is 0 while the tile width is not positive or no
        /// tile fits.
        /// </summary>
        private int Columns() => Mathf.FloorToInt(GetRatio());
        /// <summary>
        /// Row of an item index in reading order. For example, index 7 with 3 columns is in row
        /// floor(7 / 3) = 2.
        /// </summary>
        private int GetRow(int index) => Mathf.FloorToInt(index / (float)Columns());

        protected override void Initialize()
        {
            base.Initialize();

            // Medium gives a tile size until a container sets its own presentation style in
            // OnContainerSet.
            UpdateTileSize(SwimLanePresentationStyle.Medium);

            LayoutChildrenMode = UIRect.LayoutChildrenModeType.Width;
            // Size changes of a UIRect parent page update the preload count as the column count
            // changes; without such a parent the count is only set in Start.
            if (GetParentContentPage() is UIRect parentRect)
            {
                parentRect.SizeChanged += OnSizeChanged;
            }
            
            recycling = AddComponent<GridRecyclingComponent>();
            recycling.CreateItem = CreateTile;
            recycling.SetItem += SetTile;
            recycling.NeedsPreloadItems += RequestMore;
            // Rows run top to bottom with verticalSpacing between them. For example, index 8 with
            // 4 columns and tile height 300 is row 2, spanning 648 to 948.
            recycling.GetItemVerticalRange = index =>
            {
                float top = GetRow(index) * (tileSize.y + verticalSpacing);
                float bottom = top + tileSize.y;
                return (top, bottom);
            };
            // Layout and navigation links are both built from VisibleItems, so a change in the
            // visible set needs both to be redone.
            recycling.VisibleItemsChanged += () =>
            {
                NeedsLayoutChildren = true;
                NeedsNavigationUpdate?.Invoke();
            };
        }

        protected override void Start()
        {
            // The preload count depends on the column count and so on the width. The parent page
            // also becomes the viewport the recycler measures visibility against.
            recycling.StartPreloading = Columns() * startPreloadingRows;
            if (GetParentContentPage() is UIRect parentRect)
            {
                recycling.ViewportRect = parentRect;
            }
        }

        protected override void OnContainerSet(GridContainer container)
        {
            base.OnContainerSet(container);

            // Column count and row heights change with the tile size, which follows the
            // container's presentation style.
            UpdateTileSize(container.PresentationStyle);
            SetTitles(container.MetaData.Title, container.MetaData.Description);
            // With no app action an earlier info button is removed.
            SetInfoButton(container.RemoteAppAction);
        }

        /// <summary>
        /// A null action destroys any existing button and triggers a relayout. An existing button
        /// is rewired to the new action. Otherwise a new 24 by 24 info icon button is created and
        /// wired.
        /// </summary>
        private void SetInfoButton(RemoteAppAction appAction)
        {
            if (appAction == null)
            {
                if (infoButton != null)
                {
                    infoButton.OnClick.RemoveAllListeners();
                    Destroy(infoButton.gameObject);
                    infoButton = null;
                    NeedsLayoutChildren = true;
                }
                return;
            }

            if (infoButton != null)
            {
                // Old listeners are removed first, so a click runs only the latest container's
                // action.
                infoButton.OnClick.RemoveAllListeners();

                infoButton.OnClick.AddListener(() =>
                {
                    appAction.Process().AsyncCall("SetInfoButton");
                });
                
                return;
            }
            
            infoButton = ButtonFactory.CreateIconButton(
                transform, 
                Resources.Load<Sprite>("Images/Design3/MainScreen/Search/icon-info-outline"),
                new Vector2(24,24));
            
            infoButton.OnClick.AddListener(() =>
            {
                appAction.Process().AsyncCall("SetInfoButton");
            });

            // The new button still has to be placed beside the title by LayoutInfoButton.
            NeedsLayoutChildren = true;
        }
        
        protected override void Populate(bool loadingMore)
        {
            base.Populate(loadingMore);

            if (!loadingMore)
            {
                // A fresh load, as opposed to a load-more, tells the recycler to clear its current
                // items before the new count is applied.
                recycling.ClearIsNeeded = true;
            }

            ITileContainer lastContainer = CurrentDataContainers.LastOrDefault();
            // Only the last tile's recommendation id is kept; it switches load-more to token
            // paging.
            recommendationId = lastContainer is { ViewModel: { RecommendationId: var id } } ? id : null;
            
            // Every loaded child counts as an item; SetTile fills the visible ones from
            // CurrentDataContainers by index.
            recycling.TotalItemCount = CurrentDataContainers.Count;
        }

        /// <summary>
        /// offset comes from the recycler's preload request. A non-empty recommendation id selects
        /// token paging and ignores offset; a null or empty id falls back to a range starting at
        /// offset. Both ask for Columns() * loadMoreRows items.
        /// </summary>
        private void RequestMore(int offset)
        {
            if (recommendationId?.Length > 0)
            {
                LoadMore(new TokenLoadMoreContext(recommendationId, Columns() * loadMoreRows));
            }
            else
            {
                LoadMore(new RangeLoadMoreContext(offset, Columns() * loadMoreRows));
            }
        }
        
        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            // With zero width there is no horizontal space, so nothing is placed and the height is
            // left as it is.
            if (Width == 0)
            {
                return;
            }

            LayoutInfoButton();

            // We don't offset based on RightMargin, because the tiles have a curved part, so the image is not really cut off on the right side.
            Vector2 offset = new Vector2(LeftMargin, TopMargin);

            // While the error view is shown, it takes one tile row across the horizontal space and
            // no tiles are positioned.
            if (errorView != null && errorView.Active)
            {
                errorView.Position = offset;
                errorView.Size = new Vector2(HorizontalSpace, tileSize.y);
                Height = tileSize.y + 80f; // add some space from the parent.
            }
            else
            {
                List<TileContainerView> visibleTiles = recycling.VisibleItems.Values.ToList();
                if (visibleTiles.Count == 0)
                {
                    return;
                }

                // With no whole tile fitting, Columns() would be 0 and the row calculations below
                // would divide by it.
                if (GetRatio() == 0)
                {
                    return;
                }

                int columns = Columns();
                float tileWidth = tileSize.x;
                float tileHeight = tileSize.y;

                // Visible tiles are placed as a block starting at the row of FirstVisibleItem. For
                // example, 6 visible tiles, 4 columns and first visible item 8 give ceil(6 / 4) =
                // 2 rows at rows 2 and 3. The second row holds min(4, 6 - 4) = 2 tiles.
                int rows = Mathf.CeilToInt(visibleTiles.Count / (float)columns);
                for (int row = 0; row < rows; row++)
                {
                    int columnsInThisRow = Mathf.Min(columns, visibleTiles.Count - row * columns);
                    float yOffset = (GetRow(recycling.FirstVisibleItem) + row) * (tileHeight + verticalSpacing);
                    for (int column = 0; column < columnsInThisRow; column++)
                    {
                        visibleTiles[row * columns + column].Position = offset +
                                                                        new Vector2(column * (tileWidth + horizontalSpacing), yOffset);
                    }
                }

                // set our own height
                Height = GetLowestItemBottom() + 80f; // add some space from the parent.
            }
        }

        /// <summary>
        /// Places the button 16 units right of the title, after trimming the title to its text
        /// width, and centres it vertically on the title. With no title the button goes to the
        /// origin.
        /// </summary>
        private void LayoutInfoButton()
        {
            if (infoButton == null)
            {
                return;
            }

            if (titleLabel == null)
            {
                infoButton.Position = Vector2.zero;
                return;
            }
            
            titleLabel.TrimWidth();
            infoButton.Left = titleLabel.Right + 16;
            infoButton.CenterY = titleLabel.CenterY;
        }
        
        /// <summary>
        /// The edit callbacks read editMode and editedTiles each time they are called, so tiles
        /// follow later changes without being recreated.
        /// </summary>
        private TileContainerView CreateTile()
        {
            TileContainerView tile = Create<TileContainerView>(transform);
            tile.Margin = 0;
            tile.Size = tileSize;
            tile.EditMode = () => editMode;
            tile.EditModeSelected = address => 
                editMode && editedTiles.Any(x => x.Address.Equals(address));
            tile.OnSelected = (selected, container) =>
            {
                // Selection changes outside edit mode are ignored and leave editedTiles as it is.
                if (!editMode)
                {
                    return;
                }

                if (selected && !editedTiles.Any(x => x.Address.Equals(container.Address)))
                {
                    editedTiles.Add(container);
                }
                else if (!selected)
                {
                    editedTiles.RemoveAll(x => x.Address.Equals(container.Address));
                }
            };
            return tile;
        }
        
        /// <summary>
        /// Only fills a tile the recycler reports as visible at index; an index past
        /// CurrentDataContainers sets the tile to null. For example, index 10 with 4 columns is
        /// column 2, row 2. With zero columns the index becomes the column and the row index is
        /// left unchanged.
        /// </summary>
        private void SetTile(TileContainerView tile, int index)
        {
            if (recycling.VisibleItems.ContainsKey(index))
            {
                TileContainerView view = recycling.VisibleItems[index];
                view.Set(CurrentDataContainers.Count > index ? CurrentDataContainers[index] : null);
                int columns = Columns();
                if (columns > 0)
                {
                    view.ColumnIndex = index % columns;
                    view.RowIndex = index / columns;
                }
                else
                {
                    view.ColumnIndex = index;
                }
            }
        }

        private void OnSizeChanged()
        {
            recycling.StartPreloading = Columns() * startPreloadingRows;
        }

        /// <summary>
        /// Dividing by tile width plus spacing counts a gap after every tile, including the last.
        /// The check below adds one more tile when the leftover space still holds a full tile. For
        /// example, space 1100 and tile width 200 give 1100 / 224 = 4, and 1100 - (800 + 72) = 228
        /// &gt;= 200, so 5 tiles.
        /// </summary>
        private float GetRatio()
        {
            // Before a tile size is set there is no column count, and callers treat 0 as nothing
            // to lay out.
            if (tileSize.x <= 0)
            {
                return 0;
            }

            float space = HorizontalSpace;
            float tileWidth = tileSize.x + horizontalSpacing;
            int tilesPerRow = (int)(space / tileWidth);

            // If there is enough space for one more tile (without last spacing) we add it.
            if (space - ((tilesPerRow * tileSize.x) + ((tilesPerRow - 1) * horizontalSpacing)) >= tileSize.x)
            {
                tilesPerRow++;
            }
            
            return tilesPerRow;
        }
        
        #endregion

        #region Navigation

        public override bool HasNodes() => true;

        /// <summary>
        /// Rows are counted from each tile's position in the visible list, not its item index, so
        /// row 0 is the first visible row. A tile for which navigation.Add yields no node is
        /// skipped.
        /// </summary>
        private List<List<Node>> GetNodes(UINavigation navigation)
        {
            List<List<Node>> nodes = new();

            List<TileContainerView> tiles = recycling.VisibleItems.Values
                .NotNull()
                .Where(tile => tile.Active)
                .ToList();
            
            for (int i = 0; i < tiles.Count; i++)
            {
                TileContainerView tile = tiles[i];
                int rowIndex = GetRow(i);

                Node node = navigation.Add(tile.SelectableComponent);
                if (node)
                {
                    if (nodes.Count <= rowIndex)
                    {
                        nodes.Add(new List<Node>());
                    }

                    nodes[rowIndex].Add(node);
                }
            }

            return nodes.NotNull().ToList();
        }

        /// <summary>
        /// Falls back to the base result when no tile has a node. The top entry is the info button
        /// if one exists, else the first tile. Right is the last tile of the first row, bottom the
        /// first tile of the last row, and left the first tile. The first row and the first column
        /// become the top-next and left edge nodes.
        /// </summary>
        public override Node.NavBox GetBorderNodes(UINavigation navigation)
        {
            Node.NavBox info = base.GetBorderNodes(navigation);

            List<List<Node>> nodes = GetNodes(navigation);
            if (nodes.Count == 0 || nodes[0].Count == 0)
            {
                return info;
            }
            
            Node topNode = infoButton != null ? navigation.Add(infoButton.ButtonComponent) : null;
            Node topNext = topNode ?? nodes[0][0];
            Node rightNode = nodes[0][^1];
            Node bottomNode = nodes[^1][0];
            Node leftNode = nodes[0][0];
            List<Node> firstColumnNodes = nodes.Select(row => row[0]).ToList();
            List<Node> firstRow = nodes[0];

            return new Node.NavBox(topNext, rightNode, bottomNode, leftNode,
                edgeRectTop: null, edgeRectRight: null, edgeRectBottom: null, edgeRectLeft: null, 
                topNodes: info, topNextNodes: firstRow, 
                rightNodes: null, bottomNodes: null, leftNodes: firstColumnNodes);
        }

        /// <summary>
        /// Each tile node is first linked in all four directions against the full list of tile
        /// nodes. Tiles on the grid's edges are then also pointed at the surrounding rects.
        /// </summary>
        public override void Navigation(UINavigation navigation, Node.NavBox surroundings)
        {
            List<List<Node>> nodes = GetNodes(navigation);
            List<Node> all = nodes.SelectMany(list => list).ToList();
            if (nodes.Count == 0 || nodes[0].Count == 0)
            {
                return;
            }

            for (int row = 0; row < nodes.Count; row++)
            {
                for (int column = 0; column < nodes[row].Count; column++)
                {
                    nodes[row][column].Left(all)
                        .Right(all)
                        .Up(all)
                        .Down(all);
                    
                    if (column == 0)
                    {
                        nodes[row][column].Left(surroundings.LeftRect);
                    }
                    
                    if (row == 0)
                    {
                        nodes[row][column].Up(surroundings.TopRect);
                    }
                    
                    // A tile leads down out of the grid when it is in the last row, or when the
                    // next row is too short to have a tile in its column. An example is the fourth
                    // tile of a full row above a row of two.
                    if (row == nodes.Count - 1 || nodes[row + 1].Count <= column)
                    {
                        nodes[row][column].Down(surroundings.BottomRect);
                    }
                }
            }

            // The info button sits between the surroundings' top and the first tile, and is linked
            // both ways with that tile.
            if (infoButton != null)
            {
                Node button = navigation.Add(infoButton.ButtonComponent);
                button.Down(nodes[0][0]);
                nodes[0][0].Up(button);

                button.Up(surroundings.Top);
            }
        }

        public override void OnPageReappeared()
        {
            // Only the currently visible tiles are told the page reappeared.
            recycling.VisibleItems.Values.ToList().ForEach(x => x.OnPageReappeared());
        }
        
        #endregion

        /// <summary>
        /// Tile size is taken from SwimLaneView for the style. A relayout follows because columns
        /// and row positions depend on it.
        /// </summary>
        private void UpdateTileSize(SwimLanePresentationStyle style)
        {
            tileSize = SwimLaneView.GetTileSize(style);
            NeedsLayoutChildren = true;
        }
    }
}
