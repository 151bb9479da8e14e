/*
 * A command that carries the id of the challenge to join.
 */
using Sydenor.Backend.Sys.AppCommand;

namespace Sydenor.UI.Challenge.Command
{
    public class RegisterForChallengeCommand : IAppCommand
    {
        public  string ChallengeId { get; }
        public RegisterForChallengeCommand(string challengeId)
        {
            ChallengeId = challengeId;
        }
    }
}
