/*
 * Builds the authenticated POST request that claims a quest for one user.
 */
using System.Net.Http;
using System.Threading;
using Sydenor.Backend.Goal.Model;
using Sydenor.Backend.Http.RequestManager;

namespace Sydenor.Backend.QuestLog
{
    public class ApiGatewayOperationClaimQuest : BaseAuthApiGatewayOperation<ClaimGoalResponseData>
    {
        /// <summary>
        /// {0} takes the quest id and {1} the user id, so quest "q1" and user "u9" give
        /// "/quests/q1/users/u9/claim".
        /// </summary>
        private const string Endpoint = "/quests/{0}/users/{1}/claim";

        /// <summary>
        /// The user id comes first here, but the format string places the quest id first.
        /// </summary>
        public ApiGatewayOperationClaimQuest(string firebaseUid, string questId, CancellationToken cancellationToken = default) :
            base(
                HttpMethod.Post,
                string.Format(Endpoint, questId, firebaseUid),
                cancellationToken: cancellationToken)
        {
        }
    }
}
