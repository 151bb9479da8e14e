/*
 * Inputs for RouteFilterPanelView.SetData: the distance slider bounds, the elevation slider steps
 * and the tag groups.
 */
using System.Collections.Generic;
using Sydenor.Backend.Route.Model;

namespace Sydenor.UI.Route.Search.FilterPanel
{
    public class RouteFilterSetup
    {
        public (int, int) DistanceRange { get; set; }
        public float[] AscendedSliderValues { get; set; }
        public IReadOnlyList<RouteTagGroupData> Tags { get; set; }
    }
}
