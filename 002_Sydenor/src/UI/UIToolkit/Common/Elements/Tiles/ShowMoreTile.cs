/*
 * Makes a tile whose only behaviour is to push the view model's target screen address when
 * clicked.
 */
using Sydenor.Backend.ContentProvider.Model;
using Sydenor.Backend.ContentProvider;
using Sydenor.UI.Common.ScreenSystem;
using Sydenor.UI.UIToolkit.Common.Elements.Utils;
using UnityEngine.UIElements;

namespace Sydenor.UI.UIToolkit.Common.Elements.Tiles
{
    public class ShowMoreTile : Tile
    {
        public ShowMoreTile(TileSizeType sizeType, AddressRedirectionViewModel data = null) : this(
            UitkTileAssets.GetShowMoreTile(sizeType).CloneTree(), data)
        {
        }

        public ShowMoreTile(VisualElement root, AddressRedirectionViewModel data = null) : base(root)
        {
            if (data != null) Set(data);
        }

        public void Set(AddressRedirectionViewModel data)
        {
            // The address is captured from data, so the last Set decides where a click goes.
            ClickAction = () => Screens.Push(data.TargetAddress);
            Root.DeactivateChildrenPicking();
        }
    }
}
