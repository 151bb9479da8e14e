using Sydenor.UI.UIToolkit.RideNext;
using UnityEngine;
using UnityEngine.UIElements;

namespace Sydenor.UI.UIToolkit.Common.Elements.Tiles.Parts
{
    /// <summary>
    /// The tag of a tile or detail header; the RideNext tag template script under the name and
    /// argument names its callers use.
    /// </summary>
    public class TileTag : RideNextTileTag
    {
        public TileTag(VisualElement root, string text, Color? SolidBgColor = null, Color? TextColor = null,
            string IconPath = null, Color? IconColor = null)
            : base(root, text, SolidBgColor, TextColor, IconPath, IconColor)
        {
        }
    }
}
