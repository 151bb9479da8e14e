/*
 * Immutable message that holds one challenge id, set in the constructor and read-only afterwards.
 */
namespace Sydenor.Backend.Challenge.Message
{
    public class ChallengeRefreshedMessage
    {
        public string ChallengeId { get; }
        public ChallengeRefreshedMessage(string challengeId)
        {
            ChallengeId = challengeId;
        }
    }
}
