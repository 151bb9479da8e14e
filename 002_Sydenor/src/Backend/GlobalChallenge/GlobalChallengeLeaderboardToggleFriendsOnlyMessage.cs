/*
 * Empty message; each time it is handled, the friends-only leaderboard filter flips.
 */
namespace Sydenor.Backend.GlobalChallenge
{
    public class GlobalChallengeLeaderboardToggleFriendsOnlyMessage
    {
    }
}
