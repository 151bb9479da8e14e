/*
 * Keeps route data in step with two kinds of event-aggregator message. A change in a route's
 * completed distance makes it fetch that route's detail again and then refresh the
 * unfinished-route collection. An activity upload that enters the uploading state for a known
 * route makes it delete that route's detail. Both handlers are plain void methods that pass their
 * tasks to AsyncCall instead of awaiting them, so they return before the work ends.
 */
using System;
using System.Threading.Tasks;
using Caliburn.Micro;
using NLog;
using Sydenor.Backend.Activity;
using Sydenor.Backend.Activity.Upload;
using Sydenor.Backend.Network.SignalR.Hubs.ServerEvent.Messages.EntityUpdate;
using Sydenor.Backend.Route.RouteCollection;
using PeldaRia.Utils.Threading;
using PeldaRia.Logging;

namespace Sydenor.Backend.Route
{
    public class RouteCompletionUpdater : EventAggregatorSubscriber, 
        IHandle<RouteCompletedDistanceChangedMessage>,
        IHandle<ActivityUploadStatusMessage>
    {
        private readonly IRouteManager routeManager;
        private readonly IRouteCollectionManager routeCollectionManager;
        private static readonly ILogger Log = SydenorLogger.GetLogger();

        public RouteCompletionUpdater(IRouteManager routeManager, IRouteCollectionManager routeCollectionManager) : base(null, true)
        {
            this.routeManager = routeManager;
            this.routeCollectionManager = routeCollectionManager;
        }

        /// <summary>
        /// The collection refresh starts only after the fresh detail fetch for this route has
        /// completed.
        /// </summary>
        private async Task RefreshUnfinishedCollection(int routeId)
        {
            await routeManager.GetFreshRouteDetailAsync(routeId);
            await routeCollectionManager.RefreshUnfinishedCollectionAsync();
        }

        public void Handle(RouteCompletedDistanceChangedMessage distanceChangedMessage)
        {
            RefreshUnfinishedCollection(distanceChangedMessage.RouteId).AsyncCall();
        }
        
        public void Handle(ActivityUploadStatusMessage activityUploadStatusMessage)
        {
            // Every upload state other than Uploading is ignored, and so is an upload with no
            // route id.
            if (activityUploadStatusMessage.State != ActivityUploadState.Uploading)
            {
                return;
            }

            if (!activityUploadStatusMessage.RouteId.HasValue)
            {
                return;
            }

            int routeId = activityUploadStatusMessage.RouteId.Value;
            
            routeManager.DeleteRouteDetailAsync(routeId).AsyncCall();
        }
    }
}
