/*
 * Asks for a marketing dialog to be hidden, which the processor does with a plain
 * HideDialogCommand.
 */
using System;

namespace Sydenor.UI.Common.Dialog.Marketing.Command
{
    public class HideMarketingDialogCommand : BaseMarketingDialogCommand
    {
        public HideMarketingDialogCommand(MarketingDialogBase dialog, Action completed = null) : base(dialog, completed)
        {
        }
    }
}
