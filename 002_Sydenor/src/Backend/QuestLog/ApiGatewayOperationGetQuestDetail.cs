/*
 * Builds the authenticated GET request for one user's quest detail, parsed into QuestData.
 */
using System.Net.Http;
using System.Threading;
using Sydenor.Backend.Http.RequestManager;
using Sydenor.Backend.QuestLog.Model;

namespace Sydenor.Backend.QuestLog
{
    public class ApiGatewayOperationGetQuestDetail : BaseAuthApiGatewayOperation<QuestData>
    {
        /// <summary>
        /// {0} is the quest id and {1} the user id, so quest "q1" and user "u9" give
        /// "/quests/q1/users/u9".
        /// </summary>
        private const string Endpoint = "/quests/{0}/users/{1}";

        /// <summary>
        /// The user id comes first here, but the format string places the quest id first.
        /// </summary>
        public ApiGatewayOperationGetQuestDetail(string firebaseUid, string questId, CancellationToken cancellationToken = default) :
            base(
                HttpMethod.Get,
                string.Format(Endpoint, questId, firebaseUid),
                cancellationToken: cancellationToken)
        {
        }
    }
}
