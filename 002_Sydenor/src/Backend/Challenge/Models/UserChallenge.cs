/*
 * Holds a user's registration, completion and segments for one challenge. ChallengeItem reads it,
 * turning null Segments into an empty list.
 */
using System.Collections.Generic;

namespace Sydenor.Backend.Challenge.Models
{
    public class UserChallenge
    {
        public string Id { get; set; }

        public bool Registered { get; set; }

        public bool Completed { get; set; }

        public List<ChallengeSegment> Segments { get; set; }
    }
}
