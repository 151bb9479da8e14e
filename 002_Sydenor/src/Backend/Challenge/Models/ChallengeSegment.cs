/*
 * Mutable backend segment record. ChallengeSegmentItem reads its type, ids, target and value,
 * turning null numbers into 0.
 */
namespace Sydenor.Backend.Challenge.Models
{
    public class ChallengeSegment
    {
        public int? Id { get; set; }

        public string Title { get; set; }

        public ChallengeSegmentType Type { get; set; }

        public int? RouteId { get; set; }

        public int? WorkoutId { get; set; }

        public bool IsRoute { get; set; }

        public int? Target { get; set; }

        public int? Value { get; set; }

        public string Unit { get; set; }

        public bool Completed { get; set; }
    }
}
