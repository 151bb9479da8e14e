/*
 * Holds the route, dialog type and title text for a ride-next dialog; the constructor sets only
 * the route.
 */
using Sydenor.Backend.Route.Model;

namespace Sydenor.UI.Training.Dialog.RideNext
{
    public class RideNextDialogViewModel
    {
        public RouteOverview Route { get; set; }
        public RideNextDialogType DialogType { get; set; }

        public string TitleText { get; set; }

        public RideNextDialogViewModel(RouteOverview route)
        {
            Route = route;
        }
    }
}
