/*
 * Flash message placement; Bottom is the default value 0.
 */
namespace PeldaRia.UI.FlashMessage
{
    public enum FlashMessageLocation
    {
        Bottom, Top
    }
}
