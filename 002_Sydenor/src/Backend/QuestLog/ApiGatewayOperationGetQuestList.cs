/*
 * Authenticated GET of one user's quest list as a QuestData array. The uid is placed into the path
 * by string.Format; for example, "abc" gives "/quests/users/abc".
 */
using System.Net.Http;
using Sydenor.Backend.Http.RequestManager;
using Sydenor.Backend.QuestLog.Model;

namespace Sydenor.Backend.QuestLog
{
    public class ApiGatewayOperationGetQuestList : BaseAuthApiGatewayOperation<QuestData[]>
    {
        private const string Endpoint = "/quests/users/{0}";

        public ApiGatewayOperationGetQuestList(
            string firebaseUid,
            System.Threading.CancellationToken cancellationToken = default)
            : base(HttpMethod.Get, string.Format(Endpoint, firebaseUid), cancellationToken)
        {
        }
    }
}
