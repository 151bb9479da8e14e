/*
 * Looks up the multiplayer server for an event or a route, asking the backend client unless a
 * debug endpoint is configured. If the event lookup fails for any reason, it falls back to the
 * route lookup for the event's route. If the route lookup fails, it returns null, so callers must
 * handle a null result from either method.
 */
using System;
using System.Threading.Tasks;
using ArApp.Bff.Client;
using JetBrains.Annotations;
using NLog;
using Sydenor.Backend.Event.Model;
using Sydenor.Backend.Multiplayer.Model;
using Sydenor.Backend.Settings;
using PeldaRia.Logging;

namespace Sydenor.Backend.Multiplayer
{
    [UsedImplicitly]
    public class MultiplayerDataManager : IMultiplayerDataManager
    {
        private static readonly ILogger Log = SydenorLogger.GetLogger();

        private readonly IBffMultiplayerDataClient bffClient;

        public MultiplayerDataManager(IBffMultiplayerDataClient bffClient)
        {
            this.bffClient = bffClient;
        }

        /// <summary>
        /// The event's own connection limitation is kept only when the event lookup succeeds; the
        /// route fallback always gives ConnectionLimitation None.
        /// </summary>
        public async Task<MultiplayerServerInfo> GetEventInfoAsync(EventDetail eventDetail)
        {
            try
            {
                // When a debug endpoint is set, no network call is made.
                if (string.IsNullOrEmpty(AppConfig.DebugMpEndpoint))
                {
                    var info = await bffClient.GetMultiplayerEventEndpoint(eventDetail.Id);
                    return new MultiplayerServerInfo(info.Address, eventDetail.MultiplayerLimitation);
                }
                else
                {
                    return new MultiplayerServerInfo(AppConfig.DebugMpEndpoint, eventDetail.MultiplayerLimitation);
                }
            } catch (Exception e)
            {
                Log.Warn(e, "An error occured while getting multiplayer info for event: {EventId} ", eventDetail.Id);
                return await GetRouteInfoAsync(eventDetail.Route.Id);
            }
        }

        public async Task<MultiplayerServerInfo> GetRouteInfoAsync(int routeId)
        {
            try
            {
                if (string.IsNullOrEmpty(AppConfig.DebugMpEndpoint))
                {
                    var info = await bffClient.GetMultiplayerRouteEndpoint(routeId);
                    // Routes carry no connection limitation.
                    return new MultiplayerServerInfo(info.Address, MPCommon.Messages.ConnectionLimitationStatus.None);
                }
                else
                {
                    return new MultiplayerServerInfo(AppConfig.DebugMpEndpoint, MPCommon.Messages.ConnectionLimitationStatus.None);
                }
            } catch (Exception e)
            {
                Log.Warn(e, "An error occured while getting multiplayer info for route: {RouteId}", routeId);
                return null;
            }
        }
    }
}
