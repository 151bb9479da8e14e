/*
 * Carries no cancel action or label; Completed stays null.
 */
namespace Sydenor.UI.Common.WaitingIndicator.Command {
    public class HideWaitingIndicatorCommand : BaseWaitingIndicatorCommand {

        public HideWaitingIndicatorCommand() : base() { }
    }
}
