/*
 * Carries the dialog view and an optional completion callback that every show or hide dialog
 * command passes to ToggleDialogCommandProcessor.
 */
using System;
using Sydenor.Backend.Sys.AppCommand;
using PeldaRia.UI;

namespace Sydenor.UI.Common.Dialog.Command
{
    public abstract class DialogCommand : IAppCommand
    {
        public UIView Dialog { get; }
        
        public Action Completed { get; }
        
        protected DialogCommand(UIView dialog, Action completed = null)
        {
            Dialog = dialog;
            Completed = completed;
        }
    }
}
