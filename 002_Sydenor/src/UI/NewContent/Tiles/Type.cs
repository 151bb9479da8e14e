/*
 * Two tile kinds: Weight and Aero.
 */
namespace Sydenor.UI.NewContent.Tiles
{
    public enum Type
    {
        Weight,
        Aero
    }
}
