/*
 * Authenticated GraphQL query that lists one user's challenges, with optional paging and status
 * filtering, and returns them as UserChallenge entries.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading;
using Sydenor.Backend.Api;
using Sydenor.Backend.Api.GraphQL;
using Sydenor.Backend.Challenge.Models;

namespace Sydenor.Backend.Challenge.Api
{
    public class UserChallengesQuery : BaseAuthGraphQLOperation<UserChallengesQueryResponse>
    {
        private readonly string firebaseUid;
        private readonly RequestPagination pagination;
        private readonly UserChallengeQueryFilter filter;
        
        public UserChallengesQuery(string firebaseUid, IGraphQLQueryProvider queriesProvider, CancellationToken token, RequestPagination pagination = null, UserChallengeQueryFilter filter = null)
            : base(GraphQLOperationName.GetUserChallenges, queriesProvider, token)
        {
            this.firebaseUid = firebaseUid;
            this.pagination = pagination;
            this.filter = filter;
        }
        
        /// <summary>
        /// No pagination sends a null offset and limit, and no filter or no status sends a null
        /// status; a set status goes as its lower-cased enum name. Example: with neither pagination
        /// nor filter, only firebaseUid carries a value.
        /// </summary>
        protected override object PrepareVariables()
        {
            return new
            {
                firebaseUid = firebaseUid,
                offset = pagination?.Offset,
                limit = pagination?.Limit,
                status = filter?.Status?.ToString().ToLower(),
            };
        }
    }
    
    public class UserChallengesQueryResponse
    {
        public List<UserChallenge> UserChallenges { get; set; }
    }
}
