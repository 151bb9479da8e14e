/*
 * Immutable display model of one challenge. Four constructors build it from the backend record,
 * the contract data, the header contract and the tile contract. Each constructor wraps the source
 * segments in ChallengeSegmentItem and sorts unfinished segments first. Each one derives the
 * signed, completed and status flags by its own rule. IsCombo and Duration are computed on each
 * read from the stored values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ArApp.Bff.Model.Content.Response.Challenge;
using ArApp.Bff.Model.Response;
using Sydenor.Backend.Utils;
using PeldaRia.Utils.Formatters;

namespace Sydenor.Backend.Challenge.Models
{
    public class ChallengeItem
    {
        /// <summary>
        /// Registration and completion come from the nested UserChallenge, defaulting to false when
        /// it is null.
        /// </summary>
        public ChallengeItem(ChallengeData container)
        {
            if (container is null)
            {
                throw new ArgumentNullException("ChallengeItem cannot be created because container is null.");
            }
            this.Id = container.Id;
            this.DateFrom = container.StartDateTime;
            this.DateTo = container.EndDateTime;
            this.Title = container.Title;
            this.Descshort = container.Description;
            this.LogoUrl = container.Logo;
            this.RacersCount = container.RegisteredCount;
            this.IsCompleted = container.UserChallenge?.Completed ?? false;
            this.IsSigned = container.UserChallenge?.Registered ?? false;
            // History maps to Finished; every other state maps to Actual.
            this.Status = this.StateToStatus(container);
            // A null Coins or Experience becomes 0.
            this.Coins = container.Coins.GetValueOrDefault();
            this.Experience = container.Experience.GetValueOrDefault();
            // OrderBy on a bool places false before true, and the sort is stable. Segments [done
            // A, open B, open C] become [B, C, A].
            this.ChallengeSegments =
                container.UserChallenge?.Segments == null
                    ? new List<ChallengeSegmentItem>().AsReadOnly()
                    : container.UserChallenge.Segments.Select(ch => new ChallengeSegmentItem(ch))
                        .OrderBy(ch => ch.Finished)
                        .ToList()
                        .AsReadOnly();
        }

        /// <summary>
        /// Here completion is true only when every contract segment is completed. A null list gives
        /// false, but an empty list gives true, because All on no elements is true.
        /// </summary>
        public ChallengeItem(ChallengeContractData container)
        {
            if (container is null)
            {
                throw new ArgumentNullException("ChallengeItem cannot be created because container is null.");
            }
            this.Id = container.Id;
            this.DateFrom = container.StartDateTime;
            this.DateTo = container.EndDateTime;
            this.Title = container.Title;
            this.Descshort = container.Description;
            this.LogoUrl = container.Logo;
            this.RacersCount = container.RegisteredCount;
            this.IsCompleted = container.ChallengeSegments?.All(x => x.IsCompleted) ?? false;
            // The comparison follows the enum's numeric order, so Registered and every status
            // above it count as signed.
            this.IsSigned = container.UserStatus >= ChallengeContractUserStatus.Registered;
            this.Status = BffStateToStatus(container.Status);
            this.Coins = container.Coins;
            this.Experience = container.Experience;
            this.ChallengeSegments =
                container.ChallengeSegments == null
                    ? new List<ChallengeSegmentItem>().AsReadOnly()
                    : container.ChallengeSegments.Select(ch => new ChallengeSegmentItem(ch))
                        .OrderBy(ch => ch.Finished)
                        .ToList()
                        .AsReadOnly();
        }

        /// <summary>
        /// No null check here, so a null container throws NullReferenceException at the first read.
        /// Id and Status are not assigned in this overload and keep their default values.
        /// </summary>
        public ChallengeItem(ChallengeHeaderViewModelContractData container)
        {
            this.Title = container.Title;
            this.Descshort = container.Description;
            this.LogoUrl = container.LogoUrl;
            this.IsSigned = container.IsSigned;
            this.IsCompleted = container.IsCompleted;

            this.DateFrom = container.StartDateTime;
            this.DateTo = container.EndDateTime;
            this.RacersCount = container.RegisteredCount;
            this.Experience = container.Experience;
            this.Coins = container.Coins;
            this.ChallengeSegments = container.ChallengeSegments == null
                ? new List<ChallengeSegmentItem>().AsReadOnly()
                : container.ChallengeSegments
                    .Select(ch => new ChallengeSegmentItem(ch))
                    .OrderBy(ch => ch.Finished)
                    .ToList()
                    .AsReadOnly();
            // Only this overload and the tile-contract overload set PartRewardsPreview; the other
            // two leave it null.
            this.PartRewardsPreview = container.PartRewardsPreview;
        }

        /// <summary>
        /// Tile contracts derive completion from the wrapped segments rather than from a contract
        /// flag.
        /// </summary>
        public ChallengeItem(ChallengeTileViewModelContractData container)
        {
            if (container is null)
            {
                throw new ArgumentNullException("ChallengeItem cannot be created because container is null.");
            }
            this.Id = container.Id;
            this.DateFrom = container.StartDateTime;
            this.DateTo = container.EndDateTime;
            this.Title = container.Title;
            this.Descshort = container.Description;
            this.LogoUrl = container.LogoUrl;
            this.RacersCount = container.RegisteredCount;
            this.IsSigned = container.UserStatus >= ChallengeContractUserStatus.Registered;
            this.Status = BffStateToStatus(container.Status);
            this.Coins = container.Coins;
            this.Experience = container.Experience;
            this.ChallengeSegments =
                container.ChallengeSegments == null
                    ? new List<ChallengeSegmentItem>().AsReadOnly()
                    : container.ChallengeSegments.Select(ch => new ChallengeSegmentItem(ch))
                        .OrderBy(ch => ch.Finished)
                        .ToList()
                        .AsReadOnly();
            // This must run after ChallengeSegments is assigned. A null source list becomes an
            // empty list, and All then returns true, so such a tile counts as completed.
            this.IsCompleted = this.ChallengeSegments.All(x => x.Finished);
            this.PartRewardsPreview = container.PartRewardsPreview;
        }

        /// <summary>
        /// Completed maps to Finished. Every other contract status, Planned included, maps to
        /// Actual.
        /// </summary>
        private static ChallengeStatus BffStateToStatus(ChallengeContractStatus status)
        {
            switch (status)
            {
                case ChallengeContractStatus.Completed:
                    return ChallengeStatus.Finished;
                default:
                    return ChallengeStatus.Actual;
            }
        }

        private ChallengeStatus StateToStatus(ChallengeData container) =>
            container.State == ChallengeState.History ? ChallengeStatus.Finished : ChallengeStatus.Actual;

        /// <summary>
        /// A combo needs at least two segments, all of them Distance, Time or Attribute. Distance
        /// plus Time is a combo; Distance plus Route is not.
        /// </summary>
        public bool IsCombo =>
            this.ChallengeSegments.Count > 1 && this.ChallengeSegments.All(s => s.IsProgressable());

        public string Id { get; }

        public DateTime DateFrom { get; }

        public DateTime DateTo { get; }

        /// <summary>
        /// Recomputed on each read; negative when DateTo is earlier than DateFrom.
        /// </summary>
        public TimeSpan Duration => this.DateTo - this.DateFrom;

        public string Title { get; }

        public string Descshort { get; }

        public string LogoUrl { get; }

        public int RacersCount { get; }

        public bool IsCompleted { get; }

        public bool IsSigned { get; }

        public ChallengeStatus Status { get; }

        public int Coins { get; }

        public int Experience { get; }

        /// <summary>
        /// List of segments for the challenge.
        /// Contains a list of <see cref="ChallengeSegmentItem"/>
        /// </summary>
        public IReadOnlyList<ChallengeSegmentItem> ChallengeSegments { get; }

        public RewardAvatarPartContractData PartRewardsPreview { get; }
    }
}
