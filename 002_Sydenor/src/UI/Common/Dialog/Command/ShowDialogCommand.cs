/*
 * Asks the dialog command processor to show the given dialog; it adds no data of its own.
 */
using System;
using PeldaRia.UI;

namespace Sydenor.UI.Common.Dialog.Command
{
    public class ShowDialogCommand : DialogCommand
    {
        public ShowDialogCommand(UIView dialog, Action completed = null) : base(dialog, completed)
        {
        }
    }
}
