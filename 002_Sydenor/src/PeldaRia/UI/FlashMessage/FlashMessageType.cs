/*
 * Flash message kinds; Info is the default value 0.
 */
namespace PeldaRia.UI.FlashMessage
{
    public enum FlashMessageType
    {
        Info, Warning, Error
    }
}
