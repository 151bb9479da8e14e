/*
 * Handles a leave-challenge command by starting an asynchronous unregistration with the challenge
 * manager. Process does not wait for it to finish. Any failure is caught and turned into an error
 * toast instead of being thrown.
 */
using Sydenor.Backend.Challenge;
using Sydenor.Backend.Translation;
using Sydenor.UI.Common.Styles;
using Sydenor.UI.Sys.AppCommand;
using Sydenor.UI.UIToolkit.Toasts;
using PeldaRia.Utils.Threading;
using System.Threading.Tasks;

namespace Sydenor.UI.Challenge.Command
{
    public class UnregisterFromChallengeCommandProcessor : AppCommandProcessorBase<UnregisterChallengeCommand>
    {
        private readonly IChallengeManager challengeManager;
        
        public UnregisterFromChallengeCommandProcessor(IChallengeManager challengeManager)
        {
            this.challengeManager = challengeManager;
        }

        public override void Process(UnregisterChallengeCommand command)
        {
            // Returns right away; the unregistration Task is handed to AsyncCall and is not
            // awaited.
            DoUnregistrationAsync(command.ChallengeId).AsyncCall();
        }

        private async Task DoUnregistrationAsync(string challengeId)
        {
            try
            {
                await challengeManager.UnregisterFromChallengeAsync(challengeId);
            }
            catch
            {
                new Toast(I18n.Get("ChallengeLeaveErrorMessage"), ToastStyle.Error).Show();
            }
        }

    }
}
