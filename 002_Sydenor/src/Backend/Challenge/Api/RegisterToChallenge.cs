/*
 * Authenticated GraphQL mutation that registers a user, identified by Firebase UID, for one
 * challenge. Both ids given to the constructor go unchanged into the firebaseUid and challengeId
 * variables, and the reply is read into RegisterToChallengeResponse.
 */
using Sydenor.Assets.Scripts.Backend.Challenge.Api;
using Sydenor.Backend.Api.GraphQL;
using System.Net.Http;
using System.Threading;

namespace Sydenor.Backend.Challenge.Api
{
    public class RegisterToChallenge : BaseAuthGraphQLOperation<RegisterToChallengeResponse>
    {
        private readonly string firebaseUid;
        private readonly string challengeId;

        public RegisterToChallenge(
            string firebaseUid,
            string challengeId,
            IGraphQLQueryProvider queriesProvider,
            CancellationToken token)
            : base(GraphQLOperationName.RegisterUserToChallenge, queriesProvider, token)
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
}
