using System;
using System.Collections.Generic;
using System.Linq;
using ArApp.Bff.Model.Content.Response.Challenge;
using ArApp.Bff.Model.Response;
using Sydenor.Backend.ContentProvider.Model;

namespace Sydenor.Backend.Challenge.Models
{
    /// <summary>
    /// View Model for a challenge tile on home page compound of two tiles : time and distance
    /// </summary>
    public class ChallengeButtonsViewModel : IContentData
    {
        /// <summary>
        /// Throws on null data; missing segments become an empty read-only list, so
        /// ChallengeSegments is never null.
        /// </summary>
        public ChallengeButtonsViewModel(ChallengeButtonsViewModelContractData data)
        {
            if (data is null)
            {
                throw new ArgumentNullException(nameof(data), "Contract data cannot be null.");
            }
            this.Id = data.Id;
            this.StartDateTime = data.StartDateTime;
            this.EndDateTime = data.EndDateTime;
            this.IsSigned = data.IsSigned;
            this.IsCompleted = data.IsCompleted;
            // OrderBy on a bool puts unfinished segments before finished ones and keeps their
            // incoming order within each group.
            this.ChallengeSegments = data.ChallengeSegments == null
                ? new List<ChallengeSegmentItem>().AsReadOnly()
                : data.ChallengeSegments
                    .Select(ch => new ChallengeSegmentItem(ch))
                    .OrderBy(ch => ch.Finished)
                    .ToList()
                    .AsReadOnly();
        }

        /// <summary>
        /// Id of the challenge.
        /// Contains the id of the challenge as a <c>string</c>
        /// </summary>
        public string Id { get; }

        /// <summary>
        /// The start date at which the contract is open for registrations and the challenge is considered
        /// planned if the user is not signed up for it.
        /// Contains the planned start date as a <c>DateTime</c>
        /// </summary>
        public DateTime StartDateTime { get; }

        /// <summary>
        /// The end date at which the challenge will be completed if the user is signed up.
        /// Contains the end date as a <c>DateTime</c>
        /// </summary>
        public DateTime EndDateTime { get; }

        /// <summary>
        /// Indicates whether the user has signed the challenge.
        /// </summary>
        public bool IsSigned { get; }

        /// <summary>
        /// If the user has signed the challenge, indicates whether he completed it or not.
        /// </summary>
        public bool IsCompleted { get; }

        /// <summary>
        /// Indicates a list of challenges' segments
        /// </summary>
        public IReadOnlyList<ChallengeSegmentItem> ChallengeSegments { get; }
    }
}
