/*
 * Fluent builder that writes straight into one ChallengesQueryFilter created in its constructor.
 * Each With method sets a field and returns the same builder, so calls can be chained in any
 * order. A later call to the same setter overwrites the earlier value.
 */
using ArApp.Bff.Model.Response;

namespace Sydenor.Backend.Challenge
{
    public class ChallengesQueryFilterBuilder
    {
        private readonly ChallengesQueryFilter filter;

        public ChallengesQueryFilterBuilder()
        {
            // One filter per builder. Build hands back this same instance rather than a copy, so
            // With calls made after Build still change the filter already returned.
            this.filter = new ChallengesQueryFilter();
        }

        public ChallengesQueryFilter Build() => this.filter;

        public ChallengesQueryFilterBuilder WithStatus(ChallengeContractStatus status)
        {
            // Appends without checking, so adding the same status twice leaves it in the list
            // twice.
            this.filter.Statuses.Add(status);
            return this;
        }

        public ChallengesQueryFilterBuilder WithMaxDaysBefore(int? maxDaysBefore)
        {
            this.filter.MaxDaysBefore = maxDaysBefore;
            return this;
        }

        public ChallengesQueryFilterBuilder WithMaxDaysAfter(int? maxDaysAfter)
        {
            this.filter.MaxDaysAfter = maxDaysAfter;
            return this;
        }

        public ChallengesQueryFilterBuilder WithCompletion(bool? isCompleted)
        {
            this.filter.IsCompleted = isCompleted;
            return this;
        }

        public ChallengesQueryFilterBuilder WithRegistration(bool? isSigned)
        {
            this.filter.IsSigned = isSigned;
            return this;
        }
    }
}
