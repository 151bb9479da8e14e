/*
 * Challenge types: Routes is 0, Workouts 1, and Unknown is set to 99.
 */
namespace Sydenor.Backend.LongTermChallenge.Model
{
    public enum LongTermChallengeType
    {
        Routes,
        Workouts,
        Unknown = 99
    }
}
