/*
 * Command asking the app to start a route video download, carrying only the route's numeric ID.
 */
using Sydenor.Backend.Sys.AppCommand;

namespace Sydenor.UI.Sys.Video.Command
{
    public class StartVideoDownloadCommand : IAppCommand
    { 
        public int RouteId { get; }

        public StartVideoDownloadCommand(int routeId)
        {
            this.RouteId = routeId;
        }
    }
}
