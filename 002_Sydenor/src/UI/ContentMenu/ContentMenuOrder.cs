/*
 * Placement of a content menu entry: middle, top or bottom. Middle is the zero default.
 */
namespace Sydenor.UI.ContentMenu
{
    public enum ContentMenuOrder
    {
        Middle,
        Top,
        Bottom
    }
}
