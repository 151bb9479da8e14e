/*
 * Carries the marketing dialog and an optional completion callback that is shared by the show and
 * hide marketing commands. ToggleMarketingDialogCommandProcessor handles these commands.
 */
using System;
using Sydenor.Backend.Sys.AppCommand;

namespace Sydenor.UI.Common.Dialog.Marketing.Command
{
    public abstract class BaseMarketingDialogCommand : IAppCommand
    {
        public MarketingDialogBase Dialog { get; }

        public Action Completed { get; }

        protected BaseMarketingDialogCommand(MarketingDialogBase dialog, Action completed = null)
        {
            Dialog = dialog;
            Completed = completed;
        }
    }
}
