/*
 * Lets a dialog's shifting buttons be read and switched on or off.
 */
namespace Sydenor.UI.UIToolkit.Common.Dialogs
{
    public interface IDialogWithShifting
    {
        bool ShiftingButtonsEnabled { get; set; }
    }
}
