/*
 * A command that carries the id of the challenge to leave.
 */
using Sydenor.Backend.Sys.AppCommand;

namespace Sydenor.UI.Challenge.Command
{
    public class UnregisterChallengeCommand : IAppCommand
    {
        public string ChallengeId { get; }

        public UnregisterChallengeCommand(string challengeId)
        {
            ChallengeId = challengeId;
        }
    }
}
