/*
 * Holds the single boolean flag read from a challenge registration response.
 */
namespace Sydenor.Assets.Scripts.Backend.Challenge.Api
{
    public class RegisterToChallengeResponse
    {
        public bool RegisterToChallenge { get; set; }
    }
}
