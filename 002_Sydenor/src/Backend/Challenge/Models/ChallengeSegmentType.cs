/*
 * Segment kinds; Attribute is the enum's default value and the fallback for unknown contract
 * types.
 */
namespace Sydenor.Backend.Challenge.Models
{
    public enum ChallengeSegmentType
    {
        Attribute,
        Distance,
        Route,
        SingleDistance,
        Time,
        Workout,
    }
}
