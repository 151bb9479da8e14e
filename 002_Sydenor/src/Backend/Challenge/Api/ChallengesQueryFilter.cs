/*
 * Holds the criteria for a challenge list query, plus a fluent builder that fills them. Each
 * static factory starts a fresh builder, adds statuses in call order and sets both day windows to
 * int.MaxValue. Some factories also set a registration or completion flag before returning the
 * built filter. Offset, limit and ordering keep their defaults, since no builder method sets them.
 */
using System.Collections.Generic;
using ArApp.Bff.Model.Response;

namespace Sydenor.Backend.Challenge.Api
{

    public class ChallengesQueryFilter
    {
        /// <summary>
        /// Starts empty, and WithStatus appends to it, so a repeated status appears more than once.
        /// </summary>
        public List<ChallengeContractStatus> Statuses { get; set; } = new List<ChallengeContractStatus>();

        public int? MaxDaysBefore { get; set; }

        public int? MaxDaysAfter { get; set; }

        /// <summary>
        /// Defaults are offset 0 and limit 30, and setting either to null clears it.
        /// </summary>
        public int? Offset { get; set; } = 0;

        public int? Limit { get; set; } = 30;

        public bool? IsCompleted { get; set; }

        public bool? IsSigned { get; set; }

        /// <summary>
        /// Ordering stays null unless it is set directly on the filter.
        /// </summary>
        public OrderType? OrderByType { get; set; }

        public OrderDirection? OrderDirection { get; set; }

        #region Static creation methods

        /// <summary>
        /// Using int.MaxValue for both windows makes the day limits as wide as an int allows.
        /// </summary>
        public static ChallengesQueryFilter CreateAllChallengesFilter()
        {
            return new ChallengesQueryFilterBuilder()
                .WithStatus(ChallengeContractStatus.WAITING)
                .WithStatus(ChallengeContractStatus.RUNNING)
                .WithStatus(ChallengeContractStatus.COMPLETED)
                .WithMaxDaysBefore(int.MaxValue)
                .WithMaxDaysAfter(int.MaxValue)
                .Build();
        }

        public static ChallengesQueryFilter CreateOnlyRunningChallengesFilter()
        {
            return new ChallengesQueryFilterBuilder()
                .WithStatus(ChallengeContractStatus.RUNNING)
                .WithMaxDaysBefore(int.MaxValue)
                .WithMaxDaysAfter(int.MaxValue)
                .Build();
        }

        public static ChallengesQueryFilter CreateAllActualChallengesFilter()
        {
            return new ChallengesQueryFilterBuilder()
                .WithStatus(ChallengeContractStatus.RUNNING)
                .WithStatus(ChallengeContractStatus.WAITING)
                .WithMaxDaysBefore(int.MaxValue)
                .WithMaxDaysAfter(int.MaxValue)
                .Build();
        }

        /// <summary>
        /// Same statuses and windows as CreateAllActualChallengesFilter, plus IsSigned set to
        /// registered.
        /// </summary>
        public static ChallengesQueryFilter CreateAllActualChallengesWithRegistrationFilter(bool registered)
        {
            return new ChallengesQueryFilterBuilder()
                .WithStatus(ChallengeContractStatus.RUNNING)
                .WithStatus(ChallengeContractStatus.WAITING)
                .WithMaxDaysBefore(int.MaxValue)
                .WithMaxDaysAfter(int.MaxValue)
                .WithRegistration(registered)
                .Build();
        }

        /// <summary>
        /// Same as the registration variant, but it sets IsCompleted instead of IsSigned.
        /// </summary>
        public static ChallengesQueryFilter CreateAllActualChallengesWithCompletionFilter(bool isCompleted)
        {
            return new ChallengesQueryFilterBuilder()
                .WithStatus(ChallengeContractStatus.RUNNING)
                .WithStatus(ChallengeContractStatus.WAITING)
                .WithMaxDaysBefore(int.MaxValue)
                .WithMaxDaysAfter(int.MaxValue)
                .WithCompletion(isCompleted)
                .Build();
        }

        #endregion Static creation methods
    }

    /// <summary>
    /// Wraps one filter instance created in its constructor; every With method changes that
    /// instance and returns the builder for chaining.
    /// </summary>
    public class ChallengesQueryFilterBuilder
    {
        private readonly ChallengesQueryFilter filter;
        
        public ChallengesQueryFilterBuilder()
        {
            filter = new ChallengesQueryFilter();
        }

        /// <summary>
        /// Returns that same instance rather than a copy, so With calls made after Build still
        /// change the returned filter; use a new builder for each filter.
        /// </summary>
        public ChallengesQueryFilter Build()
        {
            return filter;
        }

        public ChallengesQueryFilterBuilder WithStatus(ChallengeContractStatus status)
        {
            filter.Statuses.Add(status);
            return this;
        }

        public ChallengesQueryFilterBuilder WithMaxDaysBefore(int? maxDaysBefore)
        {
            filter.MaxDaysBefore = maxDaysBefore;
            return this;
        }

        public ChallengesQueryFilterBuilder WithMaxDaysAfter(int? maxDaysAfter)
        {
            filter.MaxDaysAfter = maxDaysAfter;
            return this;
        }

        public ChallengesQueryFilterBuilder WithCompletion(bool? isCompleted)
        {
            filter.IsCompleted = isCompleted;
            return this;
        }

        public ChallengesQueryFilterBuilder WithRegistration(bool? isSigned)
        {
            filter.IsSigned = isSigned;
            return this;
        }
    }
}
