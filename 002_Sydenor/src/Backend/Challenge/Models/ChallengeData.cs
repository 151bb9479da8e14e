/*
 * Mutable record of one challenge and the user's participation. The ChallengeItem constructor that
 * takes a ChallengeData converts it into the display model.
 */
using System;

namespace Sydenor.Backend.Challenge.Models
{
    public class ChallengeData
    {
        public string Id { get; set; }

        public string ChallengeId { get; set; }

        public string Description { get; set; }

        public DateTime EndDateTime { get; set; }

        /// <summary>
        /// Nullable rewards. ChallengeItem turns a null Coins or Experience into 0.
        /// </summary>
        public int? Coins { get; set; }

        public int? Experience { get; set; }

        public string Links { get; set; }

        public string Logo { get; set; }

        public DateTime? PublishedAt { get; set; }

        public int RegisteredCount { get; set; }

        public DateTime StartDateTime { get; set; }

        public ChallengeState State { get; set; }

        public string Title { get; set; }

        /// <summary>
        /// Starts as an empty UserChallenge. ChallengeItem then reads Registered and Completed as
        /// false, and turns the null Segments into an empty segment list.
        /// </summary>
        public UserChallenge UserChallenge { get; set; } = new UserChallenge();
    }
}
