/*
 * Where an icon is placed relative to its content: left or top.
 */
namespace Sydenor.UI.Common.Formatting
{
    public enum IconPosition
    {
        Left,
        Top
    }
}
