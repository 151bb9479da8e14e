/*
 * Removes tiles from a user collection, reading the collection slug and type from the command's
 * address parameters. Route collections whose slug starts with local_ map to a
 * RouteCollectionType, and only Downloaded is supported. For each route there, a running video
 * download is canceled, the video is deleted, and the route is removed from the collection.
 * Workout collections get one batch call with all workout ids, while other route collections get
 * one call per route. Each backend call's task is handed to AsyncCall, and Process itself does not
 * wait for the removals.
 */
using System;
using System.Linq;
using NLog;
using Sydenor.Backend.Route;
using Sydenor.Backend.Route.Content.Container;
using Sydenor.Backend.Route.RouteCollection;
using Sydenor.Backend.Route.Video;
using Sydenor.Backend.Workout;
using Sydenor.Backend.Workout.Content.Container;
using Sydenor.UI.Common.Command;
using Sydenor.UI.Sys.AppCommand;
using PeldaRia;
using PeldaRia.Logging;
using PeldaRia.Utils;
using PeldaRia.Utils.Threading;
using Debug = UnityEngine.Debug;

namespace Sydenor.UI.Common.Command
{
    public class RemoveFromCollectionProcessor : AppCommandProcessorBase<RemoveFromCollectionCommand>
    {
        private static readonly global::NLog.ILogger Log = SydenorLogger.GetLogger();
        private readonly IRouteManager routeManager;
        private readonly RouteVideoManager videoManager;
        private readonly IWorkoutManager workoutManager;

        public RemoveFromCollectionProcessor(IRouteManager routeManager, RouteVideoManager videoManager, IWorkoutManager workoutManager)
        {
            // All three managers are required; a null argument throws at construction.
            this.routeManager = routeManager ?? throw new ArgumentNullException(nameof(routeManager));
            this.videoManager = videoManager ?? throw new ArgumentNullException(nameof(videoManager));
            this.workoutManager = workoutManager ?? throw new ArgumentNullException(nameof(workoutManager));
        }

        public override void Process(RemoveFromCollectionCommand command)
        {
            // An empty selection is a no-op and is checked before the address is parsed, so it
            // logs nothing.
            if (command.ContainersToRemove.Length == 0)
            {
                return;
            }

            // A missing slug or type logs a warning and drops the command.
            if (!command.CollectionAddress.TryGetParameter("collection-slug", out string slug))
            {
                Log.Warn("The collection slug is not set. The collection slug is required to remove items from collection.");
                return;
            }

            if (!command.CollectionAddress.TryGetParameter("collection-type", out string collectionType))
            {
                Log.Warn("The collection type is not set. The collection type is required to remove items from collection.");
                return;
            }

            switch (collectionType)
            {
                // This guarded case has to come before the plain Route case, which covers it; e.g.
                // type Route with slug local_Downloaded lands here, while slug my-routes goes to
                // the plain case.
                case "Route" when slug.StartsWith("local_"):
                    this.ProcessLocalRoutesCollection(slug, command.ContainersToRemove);
                    break;
                case "Workout":
                    this.ProcessWorkoutsCollection(slug, command.ContainersToRemove);
                    break;
                case "Route":
                    this.ProcessRoutesCollection(slug, command.ContainersToRemove);
                    break;
                default:
                    // Unknown collection types are logged, not thrown, unlike invalid local slugs
                    // further down.
                    Log.Error("Unsupported collection type: " + collectionType);
                    return;
            }
        }

        private void ProcessWorkoutsCollection(string slug, System.Collections.Generic.IEnumerable<Sydenor.Backend.ContentProvider.Container.ITileContainer> containersToRemove)
        {
            // Non-workout containers are filtered out without a log; ToArray collects the ids
            // before the single batch call.
            var workoutIds = containersToRemove.OfType<WorkoutTileContainer>().Select(c => c.Data.Id);
            this.workoutManager.RemoveWorkoutsFromCollection(slug, workoutIds.ToArray()).AsyncCall(nameof(this.ProcessWorkoutsCollection));
        }

        private void ProcessRoutesCollection(string slug, System.Collections.Generic.IEnumerable<Sydenor.Backend.ContentProvider.Container.ITileContainer> containersToRemove)
        {
            // One removal call per route; containers of any other type are logged and skipped.
            foreach (var containerToRemove in containersToRemove)
            {
                if (containerToRemove is RouteTileContainer container)
                {
                    int routeId = container.Data.RouteId;
                    this.routeManager.RemoveFromCollectionAsync(routeId, slug).AsyncCall(nameof(this.ProcessRoutesCollection));
                }
                else
                {
                    Log.Error($"Invalid tile container type:{containerToRemove.Address} in {nameof(this.ProcessRoutesCollection)}.");
                }
            }
        }

        private void ProcessLocalRoutesCollection(string slug, System.Collections.Generic.IEnumerable<Sydenor.Backend.ContentProvider.Container.ITileContainer> containersToRemove)
        {
            // Strips local_ and parses the rest as a RouteCollectionType; e.g. local_Downloaded
            // gives Downloaded. A slug that does not parse throws rather than logging.
            if (!EnumUtils<RouteCollectionType>.TryConvert(slug.Replace("local_", string.Empty), out var collectionType))
            {
                throw new ArgumentOutOfRangeException(nameof(slug), "Invalid collection type: " + slug);
            }

            switch (collectionType)
            {
                case RouteCollectionType.Downloaded:
                    this.RemoveRouteFromDownloaded(slug, containersToRemove);
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(collectionType), $"Unsupported collection type: {collectionType}");
            }
        }

        /// <summary>
        /// The full slug, prefix included, is passed on to RemoveFromCollectionAsync.
        /// </summary>
        private void RemoveRouteFromDownloaded(string slug, System.Collections.Generic.IEnumerable<Sydenor.Backend.ContentProvider.Container.ITileContainer> itemsToRemoveAddresses)
        {
            foreach (var container in itemsToRemoveAddresses)
            {
                if (container is RouteTileContainer routeContainer)
                {
                    var routeId = routeContainer.Data.RouteId;

                    // Only a running download is canceled first; other statuses go straight to
                    // deletion.
                    if (this.videoManager.GetVideoDownloadStatus(routeId) == RouteVideoDownloadStatus.Running)
                    {
                        this.videoManager.CancelVideoDownload(routeId);
                    }

                    // The video is deleted before the collection removal call is started.
                    this.videoManager.DeleteVideo(routeId);
                    this.routeManager.RemoveFromCollectionAsync(routeId, slug).AsyncCall(nameof(this.RemoveRouteFromDownloaded));
                }
                else
                {
                    Log.Error($"Invalid tile container type:{container.Address} in {nameof(this.RemoveRouteFromDownloaded)}.");
                }
            }
        }
    }
}
