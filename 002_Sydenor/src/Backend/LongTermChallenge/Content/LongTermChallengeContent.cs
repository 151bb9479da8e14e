/*
 * Container id strings for long-term challenge content; each constant's value equals its own name.
 */
namespace Sydenor.Backend.LongTermChallenge.Content
{
    public static class LongTermChallengeContent
    {
        public const string MapContainerId = "MapContainerId";
        public const string ProgressContainerId = "ProgressContainerId";
        public const string UpgradeContainerId = "UpgradeContainerId";
    }
}
