using Sydenor.Backend.Sys.AppCommand;
using System;
using UnityEngine.Events;

namespace Sydenor.UI.Common.WaitingIndicator.Command {
    /// <summary>
    /// Shows the rotating waiting indicator on stack.
    /// If another waiting indicator compoenent on stack is started, this one will have no effect.
    /// </summary>
    /// <param name="cancelAction">Function that should be executed by cancelling tapping the indicator.
    /// If null, indicator is not cancelable.</param>
    public class ShowWaitingIndicatorCommand : BaseWaitingIndicatorCommand {

        public UnityAction CancelAction { get; }
        public string ProgressLabelText { get; }

        public ShowWaitingIndicatorCommand(UnityAction cancelAction = null, string progressLabelText = null,
            Action completed = null) : base(completed) {
            CancelAction = cancelAction;
            // Null becomes empty, so readers never see a null label.
            ProgressLabelText = progressLabelText ?? string.Empty;
        }
    }
}
