/*
 * Garage section buttons with explicit values 0 and 1.
 */
namespace Sydenor.UI.UIToolkit.Garage.Common
{
    public enum GarageSectionButtonType
    {
        MyGear = 0,
        Presets = 1
    }
}
