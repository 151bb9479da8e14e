/*
 * Asks for a marketing dialog to be filled from a view model and shown, with optional button
 * callbacks and a callback that runs when the dialog is closed through cancel.
 */
using System;

namespace Sydenor.UI.Common.Dialog.Marketing.Command
{
    public class ShowMarketingDialogCommand : BaseMarketingDialogCommand
    {
        public IMarketingDialogViewModel ViewModel { get; }

        /// <summary>
        /// Each button action receives the dialog, so the handler can hide or change it.
        /// </summary>
        public Action<MarketingDialogBase> PrimaryAction { get; }

        public Action<MarketingDialogBase> SecondaryAction { get; }
        /// <summary>
        /// Runs after the cancel path has dispatched the hide, not when the primary or secondary
        /// buttons are used.
        /// </summary>
        public Action CloseAction { get; }

        public ShowMarketingDialogCommand(MarketingDialogBase dialog, IMarketingDialogViewModel viewModel,
            Action<MarketingDialogBase> primaryAction = null, Action<MarketingDialogBase> secondaryAction = null,
            Action completed = null, Action closeAction = null) : base(dialog, completed)
        {
            ViewModel = viewModel;
            PrimaryAction = primaryAction;
            SecondaryAction = secondaryAction;
            CloseAction = closeAction;
        }
    }
}
