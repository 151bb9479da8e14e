/*
 * Base for waiting-indicator app commands, holding an optional callback given at construction as
 * Completed.
 */
using Sydenor.Backend.Sys.AppCommand;
using System;

namespace Sydenor.UI.Common.WaitingIndicator.Command {
    public abstract class BaseWaitingIndicatorCommand : IAppCommand {

        public Action Completed { get; }


        protected BaseWaitingIndicatorCommand(Action completed = null) {
            Completed = completed;
        }

    }
}
