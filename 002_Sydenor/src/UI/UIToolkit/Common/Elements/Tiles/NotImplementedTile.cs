/*
 * Stands in for a tile whose view model type has no dedicated tile. CreateMockVE builds the
 * element tree in code, and the constructor sizes it like a real tile of the given size type, sets
 * the label text and logs an error naming the view model type each time one is created.
 */
using Sydenor.Backend.ContentProvider.Model;
using UnityEngine;
using UnityEngine.UIElements;
using Sydenor.UI.UIToolkit.Common.Elements.Utils;

namespace Sydenor.UI.UIToolkit.Common.Elements.Tiles
{
    /// <summary>
    /// Mock tile when tile is not implemented yet
    /// </summary>
    public class NotImplementedTile : Tile
    {
        public NotImplementedTile(TileSizeType sizeType, BaseTileViewModel data = null) : base(CreateMockVE())
        {
            Vector2 size = UitkTileAssets.GetTileSize(data, sizeType);
            this.Root.style.width = size.x;
            this.Root.style.height = size.y;
            // In debug builds the label names the view model type. A null data gives a null name,
            // so the text reads "Tile  not implemented". Outside debug builds the label is blank.
            this.Root.AssertQ<Label>().text = UIController.Instance.BuildConfig.IsDebug ? "Tile " + data?.GetType().Name + " not implemented" : string.Empty;
            Log.Error("Tile for view model type {ViewModelType} is not implemented.", data?.GetType().Name);
        }

        /// <summary>
        /// Builds the tree the constructor relies on: one Label, which the constructor finds by
        /// type, plus an empty "TileBackground" element.
        /// </summary>
        private static VisualElement CreateMockVE() {
            var root = new VisualElement() {
                name = "NotImplementedTile"
            };
            root.AddToClassList("background-canvas");
            root.style.paddingBottom = 16f;
            root.style.paddingTop = 16f;
            root.style.paddingLeft = 16f;
            root.style.paddingRight = 16f;
            root.style.alignItems = Align.Center;
            root.style.justifyContent = Justify.Center;
            var label = new Label("Tile not implemented") {style = {
                whiteSpace = WhiteSpace.Normal, 
                unityTextAlign = TextAnchor.MiddleCenter
            }};
            label.AddToClassList("default");
            label.AddToClassList("bold16");
            root.Add(label);
            root.Add(new VisualElement() {name = "TileBackground"});
            return root;
        }
    }
}
