/*
 * Asks the dialog command processor to hide the given dialog; it adds no data of its own.
 */
using System;
using PeldaRia.UI;

namespace Sydenor.UI.Common.Dialog.Command
{
    public class HideDialogCommand : DialogCommand
    {
        public HideDialogCommand(UIView dialog, Action completed = null) : base(dialog, completed)
        {
        }
    }
}
