/*
 * Handles a join-challenge command by starting an asynchronous registration with the challenge
 * manager. Process does not wait for it to finish. Any failure is caught and shown to the user as
 * an error toast instead of being thrown.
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
    public class RegisterForChallengeCommandProcessor : AppCommandProcessorBase<RegisterForChallengeCommand>
    {
        private readonly IChallengeManager challengeManager;
        
        public RegisterForChallengeCommandProcessor(IChallengeManager challengeManager)
        {
            this.challengeManager = challengeManager;
        }

        public override void Process(RegisterForChallengeCommand command)
        {
            // Returns right away; the registration Task is handed to AsyncCall and is not awaited.
            DoRegistrationAsync(command.ChallengeId).AsyncCall();
        }
        
        private async Task DoRegistrationAsync(string challengeId)
        {
            try
            {
                await challengeManager.RegisterToChallengeAsync(challengeId);
            }
            catch
            {
                new Toast(I18n.Get("ChallengeJoinErrorMessage"), ToastStyle.Error).Show();
            }
        }
        
    }
}
