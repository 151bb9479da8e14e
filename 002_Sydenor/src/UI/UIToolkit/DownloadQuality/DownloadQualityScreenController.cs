/*
 * Holds the route id and name for the download screen and starts a video download through the
 * route video manager after a free-space check; Set must run before DownloadVideo so the id and
 * name are filled.
 */
using Caliburn.Micro;
using Sydenor.Backend.Route.Detail;
using Sydenor.Backend.Route.Video;
using Sydenor.UI.Sys.RemoteAnalytics;
using Sydenor.UI.Sys.Video;

namespace Sydenor.UI.UIToolkit.DownloadQuality
{
    public class DownloadQualityScreenController : UitkScreenController
    {
        private DownloadQualityScreen screen;
        private RouteVideoManager videoManager;
        
        private int routeId;
        private string routeName;
        
        /// <summary>
        /// Services are resolved from the IoC container once, when the component wakes.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();

            screen = baseScreen as DownloadQualityScreen;
            uiAnalyticsManager = IoC.Get<IUiAnalyticsManager>();
            videoManager = IoC.Get<RouteVideoManager>();
        }
        
        public void Set(RouteDetail route) {
            routeId = route.RouteOverview.Id;
            routeName = route.RouteOverview.Name;
        }
        
        public void Close() {
            screen.Close();
        }

        public bool DownloadVideo(RouteVideoSetData route, out bool unauthorizedAccess)
        {
            // Without enough free space no download starts and unauthorizedAccess is false, so the
            // screen shows no permission dialog.
            if (videoManager.CheckFreeSpaceForVideoDownload(route.SizeBytes))
                return videoManager.StartVideoDownloadAsync(routeId, route, routeName, out unauthorizedAccess);

            unauthorizedAccess = false;
            return false;
        }
    }
}
