/*
 * Status of a user's challenge; Open is zero and so is the default.
 */
namespace Sydenor.Backend.Challenge.Models
{
    public enum UserChallengeStatus
    {
        Open,
        Finished
    }
}
