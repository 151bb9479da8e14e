/*
 * Describes which challenges to fetch: a day window around now, a set of contract statuses,
 * optional completion and registration flags, ordering, and paging. Each static factory starts a
 * new ChallengesQueryFilterBuilder, adds statuses in the order written, and sets both day limits
 * to int.MaxValue. Some factories also set IsSigned or IsCompleted. None of the factories set
 * OrderByType or OrderDirection, so those stay null. Every call returns a new instance, so callers
 * may change the result without affecting other callers.
 */
using System.Collections.Generic;
using ArApp.Bff.Model.Response;

namespace Sydenor.Backend.Challenge
{
    public class ChallengesQueryFilter
    {
        public ChallengesQueryFilter()
        {
        }

        public int? MaxDaysBefore { get; set; }

        public int? MaxDaysAfter { get; set; }

        /// <summary>
        /// Starts as an empty list so that ChallengesQueryFilterBuilder.WithStatus can add to it
        /// straight away. An empty list is what the consumer receives when no status was added.
        /// </summary>
        public List<ChallengeContractStatus> Statuses { get; set; } = new List<ChallengeContractStatus>();

        public bool? IsCompleted { get; set; }

        public bool? IsSigned { get; set; }

        public OrderType? OrderByType { get; set; }

        public OrderDirection? OrderDirection { get; set; }

        /// <summary>
        /// Paging defaults to the first page of 30 items unless a caller overrides Offset or Limit.
        /// </summary>
        public int? Offset { get; set; } = 0;

        public int? Limit { get; set; } = 30;

        /// <summary>
        /// Covers Planned, Actual and Completed challenges, with the widest day window an int can
        /// hold.
        /// </summary>
        public static ChallengesQueryFilter CreateAllChallengesFilter() =>
            new ChallengesQueryFilterBuilder()
                .WithStatus(ChallengeContractStatus.Planned)
                .WithStatus(ChallengeContractStatus.Actual)
                .WithStatus(ChallengeContractStatus.Completed)
                .WithMaxDaysBefore(int.MaxValue)
                .WithMaxDaysAfter(int.MaxValue)
                .Build();

        public static ChallengesQueryFilter CreateOnlyRunningChallengesFilter() =>
            new ChallengesQueryFilterBuilder()
                .WithStatus(ChallengeContractStatus.Actual)
                .WithMaxDaysBefore(int.MaxValue)
                .WithMaxDaysAfter(int.MaxValue)
                .Build();

        public static ChallengesQueryFilter CreateAllActualChallengesFilter() =>
            new ChallengesQueryFilterBuilder()
                .WithStatus(ChallengeContractStatus.Actual)
                .WithStatus(ChallengeContractStatus.Planned)
                .WithMaxDaysBefore(int.MaxValue)
                .WithMaxDaysAfter(int.MaxValue)
                .Build();

        /// <summary>
        /// Same statuses and window as CreateAllActualChallengesFilter, plus IsSigned set to the
        /// given flag.
        /// </summary>
        public static ChallengesQueryFilter CreateAllActualChallengesWithRegistrationFilter(bool registered)
            => new ChallengesQueryFilterBuilder()
                .WithStatus(ChallengeContractStatus.Actual)
                .WithStatus(ChallengeContractStatus.Planned)
                .WithMaxDaysBefore(int.MaxValue)
                .WithMaxDaysAfter(int.MaxValue)
                .WithRegistration(registered)
                .Build();

        /// <summary>
        /// Same statuses and window as CreateAllActualChallengesFilter, plus IsCompleted set to the
        /// given flag.
        /// </summary>
        public static ChallengesQueryFilter CreateAllActualChallengesWithCompletionFilter(bool isCompleted)
            => new ChallengesQueryFilterBuilder()
                .WithStatus(ChallengeContractStatus.Actual)
                .WithStatus(ChallengeContractStatus.Planned)
                .WithMaxDaysBefore(int.MaxValue)
                .WithMaxDaysAfter(int.MaxValue)
                .WithCompletion(isCompleted)
                .Build();
    }
}
