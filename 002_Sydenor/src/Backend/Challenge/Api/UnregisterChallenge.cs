/*
 * Authenticated GraphQL mutation that removes a user's registration from a challenge. It sends the
 * Firebase UID and challenge id as variables in the same shape as RegisterToChallenge, and its
 * response type carries a single boolean result.
 */
using Sydenor.Backend.Api.GraphQL;
using System.Net.Http;
using System.Threading;

namespace Sydenor.Backend.Challenge.Api
{
    public class UnregisterChallenge : BaseAuthGraphQLOperation<UnregisterFromChallengeResponse>
    {
        private readonly string firebaseUid;
        private readonly string challengeId;

        public UnregisterChallenge(
            string firebaseUid,
            string challengeId,
            IGraphQLQueryProvider queriesProvider,
            CancellationToken token) 
            : base(GraphQLOperationName.UnregisterUserToChallenge, queriesProvider, token)
        {
            this.firebaseUid = firebaseUid;
            this.challengeId = challengeId;
        }

        protected override object PrepareVariables()
        {
            return new
            {
                firebaseUid = firebaseUid,
                challengeId = challengeId,
            };
        }
    }

    /// <summary>
    /// Receives the boolean result returned by the unregister operation.
    /// </summary>
    public class UnregisterFromChallengeResponse
    {
        public bool UnregisterFromChallenge { get; set; }
    }
}
