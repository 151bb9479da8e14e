/*
 * Supplies GridView with tile views and binds them to entries of Data by index, sized from the
 * style's tile size. While edit mode is on, it also tracks which tiles the user selects, keyed by
 * Address, and hands them back from FinishEditing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PeldaRia.UI;
using Sydenor.UI.Common.Content.SwimLane;
using Sydenor.Backend.ContentProvider;
using Sydenor.Backend.ContentProvider.Container;
using UnityEngine;

namespace Sydenor.UI.Common.Views.GridView
{
    public class TileGridDataSource : IGridViewDataSource
    {
        public SwimLanePresentationStyle TileStyle { get; set; } = SwimLanePresentationStyle.Medium;
        public List<ITileContainer> Data;

        public Action<TileContainerView> OnTileCreate { get; set; }

        private readonly List<ITileContainer> editedTiles = new List<ITileContainer>();
        private bool editMode;
        private int tileCount;

        public UIRect CreateItem(Transform transform)
        {
            TileContainerView result;
            // The counter gives each created tile a distinct object name.
            result = UIRect.Create<TileContainerView>(transform,
                "TileContainer_" + tileCount++);
            result.Margin = 0;
            result.EditMode = () => editMode;
            result.EditModeSelected = address =>
                editMode && editedTiles.Any(x => x.Address.Equals(address));
            // Selection changes are ignored outside edit mode. Selecting adds the container once
            // per address; deselecting removes every entry with that address.
            result.OnSelected = (selected, container) =>
            {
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
            OnTileCreate?.Invoke(result);

            return result;
        }

        public void SetData(UIRect item, int index)
        {
            if (item is TileContainerView tile)
            {
                item.Size = TileSize();
                // An index beyond Data binds the tile to null rather than failing.
                tile.Set(Data.Count > index ? Data[index] : null);
            }
        }

        public void SetAnalytics(UIRect item, int row, int column)
        {
            if (item is not TileContainerView tile)
            {
                return;
            }

            tile.ColumnIndex = column;
            tile.RowIndex = row;
        }

        public int GetItemCount()
        {
            // Data must be assigned before the grid asks for its count.
            return Data.Count;
        }

        public Vector2 TileSize()
        {
            return SwimLaneView.GetTileSize(TileStyle);
        }

        public void StartEditing()
        {
            editMode = true;
        }

        /// <summary>
        /// Leaves edit mode and returns a copy of the selection, then empties the list for the next
        /// session.
        /// </summary>
        public ITileContainer[] FinishEditing()
        {
            editMode = false;
            var edited = editedTiles.ToArray();
            editedTiles.Clear();
            return edited;
        }
    }
}
