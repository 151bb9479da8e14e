/*
 * Dialog action styles; Default is value 0.
 */
namespace PeldaRia.UI.Dialogs
{
    public enum DialogActionStyle
    {
        Default,
        Cancel,
        Destructive,
        Tertiary
    }
}
