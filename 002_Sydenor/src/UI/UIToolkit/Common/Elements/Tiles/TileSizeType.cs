/*
 * Tile sizes; Small is the default value 0.
 */
namespace Sydenor.UI.UIToolkit.Common.Elements.Tiles
{
    public enum TileSizeType
    {
        Small,
        Large,
        Square
    }
}
