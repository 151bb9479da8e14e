/*
 * Turns marketing dialog commands into plain dialog commands. A show command fills the dialog's
 * data and button actions, sets a cancel action that hides the dialog, and then dispatches a
 * ShowDialogCommand. A hide command becomes a HideDialogCommand. Both go through the injected
 * dispatcher, so ToggleDialogCommandProcessor does the actual showing and hiding.
 */
using System;
using Sydenor.Backend.Sys.AppCommand;
using Sydenor.Backend.Sys.AppCommand.Exception;
using Sydenor.UI.Common.Dialog.Command;
using Sydenor.UI.Sys.AppCommand;

namespace Sydenor.UI.Common.Dialog.Marketing.Command
{
    public class ToggleMarketingDialogCommandProcessor : AppCommandProcessorBase<BaseMarketingDialogCommand>
    {
        private readonly IAppCommandDispatcher commandDispatcher;

        public ToggleMarketingDialogCommandProcessor(IAppCommandDispatcher commandDispatcher)
        {
            // A dispatcher is required, because every command handled here ends in a dispatch.
            this.commandDispatcher = commandDispatcher ?? throw new ArgumentNullException(nameof(commandDispatcher));
        }

        public override void Process(BaseMarketingDialogCommand command)
        {
            // Any other command type, including null, throws AppCommandNotSupportedException.
            switch (command)
            {
                case ShowMarketingDialogCommand showCommand:
                    ShowMarketingDialog(showCommand);
                    break;
                case HideMarketingDialogCommand hideCommand:
                    HideMarketingDialog(hideCommand);
                    break;
                default:
                    throw new AppCommandNotSupportedException(command, this);
            }
           
        }
        
        private void ShowMarketingDialog(ShowMarketingDialogCommand showDialogCommand)
        {
            var dialog = showDialogCommand.Dialog;
            // SetData runs before the actions are set and before the dialog is shown, so its
            // buttons and image exist when the dialog is shown; a null view model is ignored and
            // leaves earlier content in place.
            dialog.SetData(showDialogCommand.ViewModel);
            dialog.PrimaryButton = showDialogCommand.PrimaryAction;
            dialog.SecondaryButton = showDialogCommand.SecondaryAction;
            // Cancel dispatches the hide first and then runs the caller's CloseAction.
            dialog.CancelAction = () =>
            {
                commandDispatcher.Dispatch(new HideDialogCommand(dialog));
                showDialogCommand.CloseAction?.Invoke();
            };
                
            // The lambda reads Completed only when the dialog finishes showing, so a null
            // Completed is fine.
            commandDispatcher.Dispatch(new ShowDialogCommand(dialog, () => showDialogCommand.Completed?.Invoke()));
        }

        private void HideMarketingDialog(HideMarketingDialogCommand hideDialogCommand)
        {
            // The dialog's own CancelAction is not run here, so CloseAction runs only when the
            // dialog is cancelled.
            commandDispatcher.Dispatch(new HideDialogCommand(hideDialogCommand.Dialog, () => hideDialogCommand.Completed?.Invoke()));
        }
    }
}
