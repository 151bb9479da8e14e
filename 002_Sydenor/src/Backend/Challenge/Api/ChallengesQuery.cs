/*
 * Unauthenticated GraphQL query that fetches challenges, optionally filtered by state, and reads
 * the response into a list of challenge data.
 */
using System.Collections.Generic;
using System.Net.Http;
using System.Threading;
using Sydenor.Backend.Api.GraphQL;
using Sydenor.Backend.Challenge.Models;

namespace Sydenor.Backend.Challenge.Api
{
    public class ChallengesQuery : BaseGraphQLOperation<ChallengesQueryResponse>
    {
        private readonly ChallengeQueryFilter filter;

        public ChallengesQuery(IGraphQLQueryProvider queriesProvider, CancellationToken token, ChallengeQueryFilter filter = null) 
            : base(GraphQLOperationName.GetChallenges, queriesProvider, token)
        {
            this.filter = filter;
        }

        /// <summary>
        /// With no filter an empty variables object is sent, so no filter variable is passed.
        /// </summary>
        protected override object PrepareVariables()
        {
            return filter?.ToVariables() ?? new { };
        }
    }
    
    public class ChallengesQueryResponse
    {
        public List<ChallengeData> Challenges { get; set; }
    }
}
