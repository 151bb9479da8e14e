/*
 * Processes StartVideoDownloadCommand by loading the route's details and pushing a
 * download-quality screen filled with that route. Process returns at once, and the loading and
 * screen creation finish asynchronously.
 */
using System;
using System.Threading.Tasks;
using Sydenor.Backend.Route;
using Sydenor.Backend.Route.Detail;
using Sydenor.Backend.Route.Video;
using Sydenor.UI.Common.ScreenSystem;
using Sydenor.UI.Sys.AppCommand;
using Sydenor.UI.UIToolkit;
using Sydenor.UI.UIToolkit.DownloadQuality;
using PeldaRia.Utils.Threading;

namespace Sydenor.UI.Sys.Video.Command
{
    public class VideoDownloadCommandProcessor : AppCommandProcessorBase<StartVideoDownloadCommand>
    {
        private readonly RouteVideoManager videoManager;
        private readonly IRouteManager routeManager;
        
        public VideoDownloadCommandProcessor(RouteVideoManager videoManager, IRouteManager routeManager)
        {
            this.videoManager = videoManager ?? throw new ArgumentNullException(nameof(videoManager));
            this.routeManager = routeManager ?? throw new ArgumentNullException(nameof(routeManager));
        }

        /// <summary>
        /// AsyncCall starts the task without waiting for it, so the command dispatcher is free
        /// before the route details arrive.
        /// </summary>
        public override void Process(StartVideoDownloadCommand command) 
        {
            ProcessInternal(command.RouteId).AsyncCall();
        }

        private async Task ProcessInternal(int routeId)
        {
            // The screen is created only after the route details have loaded, so a failed fetch
            // stops the method before any screen is pushed.
            var route = await this.routeManager.GetRouteDetailAsync(routeId);

            // The screen is set up with the route before Push, so it has its data when it is
            // shown.
            var screen = UitkScreensManager.Instance.InstantiateScreen<DownloadQualityScreen>();
            screen.Set(route);
            
            
            Screens.Push(screen);
        }
    }
}
