/*
 * Renders every child of a GridContainer as a tile inside the Tiles element, with an optional
 * upper-cased title. The root-only constructor queries the elements, hides the title, empties
 * Tiles and registers Set for GridContainer loads. The container constructor chains to it and then
 * calls InitContainer. Set clears the old tiles before adding new ones, so repeated loads do not
 * pile up, and AddTile builds each tile on its own.
 */
using System;
using System.Linq;
using Sydenor.Backend.ContentProvider.Container;
using Sydenor.Backend.ContentProvider.Model;
using Sydenor.UI.UIToolkit.Common.Elements;
using Sydenor.UI.UIToolkit.Common.Elements.Tiles;
using Sydenor.UI.UIToolkit.Common.Elements.Utils;
using UnityEngine;
using UnityEngine.UIElements;

namespace Sydenor.UI.UIToolkit.Detail
{
    public class TileGrid : DetailContainerScript
    {
        readonly Label title;
        readonly VisualElement tiles;

        public TileGrid(VisualElement root, GridContainer container)
            : this(root)
        {
            InitContainer(container);
        }

        public TileGrid(VisualElement root)
            : base(root)
        {
            RegisterContainerLoaded<GridContainer>(Set);
            
            var scroll = root.Q<ScrollView>();
            title = root.AssertQ<Label>("Title");
            title.SetDisplay(false);
            tiles = root.AssertQ("Tiles");
            tiles.Clear();
        }

        public void Set(GridContainer container)
        {
            SetDisplay(container.Containers.Count > 0);
            tiles.Clear();

            // A null MetaData, a null title and an empty title all hide the title label.
            if (string.IsNullOrEmpty(container.MetaData?.Title))
            {
                title.SetDisplay(false);
            }
            else
            {
                title.SetDisplay(true);
                title.text = container.MetaData.Title.ToUpper();
            }
            
            var style = container.PresentationStyle.FromSwimlaneType();

            var viewModels = container.Containers
                .Cast<ITileContainer>()
                .ToList()
                .Select(x => x.ViewModel)
                .ToList();
            
            foreach (var model in viewModels)
            {
                AddTile(model, style);
            }
        }

        /// <summary>
        /// If creating one tile throws, a warning is logged and only that tile is skipped, so the
        /// rest of the grid is still built.
        /// </summary>
        void AddTile(BaseTileViewModel tileModel, TileSizeType style)
        {
            try
            {
                var tile = UitkTileAssets.CreateFromViewModel(tileModel, style);
                tile.SetGridMargins();
                tiles.Add(tile.Root);
            }
            catch (Exception ex)
            {
                Log.Warn($"Failed to create tile for model {tileModel?.GetType()}: {ex.Message}");
            }
            
        }
    }
}
