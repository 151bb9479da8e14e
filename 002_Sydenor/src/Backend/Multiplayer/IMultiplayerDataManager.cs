/*
 * Asynchronously fetches multiplayer server info, either for an event from its details or for a
 * route by its id.
 */
using System.Threading.Tasks;
using Sydenor.Backend.Event.Model;
using Sydenor.Backend.Multiplayer.Model;

namespace Sydenor.Backend.Multiplayer
{
    public interface IMultiplayerDataManager
    {
        Task<MultiplayerServerInfo> GetEventInfoAsync(EventDetail eventDetail);
        Task<MultiplayerServerInfo> GetRouteInfoAsync(int routeId);
    }
}
