/*
 * Two avatar view states; Loading comes first and is the default.
 */
namespace Sydenor.UI.UIToolkit.Garage
{
    public enum AvatarViewState
    {
        Loading,
        Ready
    }
}
