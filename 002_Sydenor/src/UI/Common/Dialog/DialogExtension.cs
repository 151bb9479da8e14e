/*
 * Shortcuts that show or hide a Design3Dialog by dispatching commands through the app command
 * dispatcher instead of calling the dialogs view directly.
 */
using Sydenor.UI.Common.Dialog.Command;

namespace Sydenor.UI.Common.Dialog
{
    public static class DialogExtension
    {
        public static void ShowDialog(this Design3Dialog me)
        {
            UIController.Instance.AppCommandDispatcher.Dispatch(new ShowDialogCommand(me));
        }

        public static void HideDialog(this Design3Dialog me)
        {
            UIController.Instance.AppCommandDispatcher.Dispatch(new HideDialogCommand(me));
        }
    }
}
