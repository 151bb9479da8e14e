/*
 * The marketing dialog processor turns a hide into exactly one generic HideDialogCommand sent
 * through the dispatcher. That command carries the caller's follow-up as Completed.
 */
using System.Collections.Generic;
using Sydenor.Backend.Sys.AppCommand;
using Sydenor.Tests.Support;
using Sydenor.UI.Common.Dialog.Command;
using Sydenor.UI.Common.Dialog.Marketing.Command;
using Xunit;

namespace Sydenor.Tests.UI
{
    public class MarketingDialogCommandTests
    {
        [Fact]
        public void Hiding_a_marketing_dialog_runs_the_callers_follow_up_once_the_dialog_is_hidden()
        {
            var dispatched = new List<IAppCommand>();
            // The fake records every command passed to Dispatch and returns null for any other
            // call.
            var dispatcher = Fake<IAppCommandDispatcher>.Of((name, args) =>
            {
                if (name == nameof(IAppCommandDispatcher.Dispatch)) dispatched.Add((IAppCommand)args[0]);
                return null;
            });
            var followUps = 0;

            new ToggleMarketingDialogCommandProcessor(dispatcher).Process(new HideMarketingDialogCommand(null, () => followUps++));

            // The generic hide gets the follow-up and runs it when the dialog is gone.
            var hide = Assert.IsType<HideDialogCommand>(Assert.Single(dispatched));
            Assert.NotNull(hide.Completed);
            // Invoking Completed runs the follow-up exactly once.
            hide.Completed();
            Assert.Equal(1, followUps);
        }
    }
}
