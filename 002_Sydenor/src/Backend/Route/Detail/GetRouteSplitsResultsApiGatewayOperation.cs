/*
 * Loads a route's split leaderboard through an authenticated GET, then completes each parsed
 * entry: every user result gets its Time from the millisecond value, and both display names are
 * set to the user name.
 */
using System.Net.Http;
using System.Threading.Tasks;
using ArApp.Bff.Model.Response;
using Sydenor.Backend.Http.RequestManager;
using PeldaRia.Utils;

namespace Sydenor.Backend.Route.Detail
{
    public class GetRouteSplitsResultsApiGatewayOperation : BaseAuthApiGatewayOperation<RouteSplitResultData[]>
    {
        /// <summary>
        /// The route id fills the placeholder, e.g. 42 gives /leaderboards/routes/42/splits.
        /// </summary>
        const string PathTemplate = "/leaderboards/routes/{0}/splits";

        public GetRouteSplitsResultsApiGatewayOperation(int routeId, System.Threading.CancellationToken ct = default)
            : base(HttpMethod.Get, string.Format(PathTemplate, routeId), ct)
        {
        }

        protected override async Task<RouteSplitResultData[]> ParseResponseAsync(HttpResponseMessage response)
        {
            var result = await base.ParseResponseAsync(response);
            result.ForEach(s =>
            {
                s.UserResults.ForEach(r =>
                {
                    // E.g. 65000 ms becomes 1 min 5 s; any value parsed into Time is overwritten.
                    r.Time = System.TimeSpan.FromMilliseconds(r.TimeMilliseconds);
                    r.NameLong = r.UserName;
                    r.NameShort = r.UserName;
                });
            });
            
            return result;
        }
    }
}
