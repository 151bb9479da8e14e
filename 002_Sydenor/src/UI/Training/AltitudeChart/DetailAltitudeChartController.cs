/*
 * Feeds DetailAltitudeChartView from route data and the followed rider. SetData stores the
 * geometry, passes the route to the view, works out slope-change indices unless omni mode is on,
 * and draws the chart at distance 0. UpdateChart then redraws at the rider's route distance while
 * the view is active.
 */
using System.Collections.Generic;
using Sydenor.Backend.Route;
using Sydenor.Backend.Route.Detail;
using Sydenor.Backend.Route.Model;
using Sydenor.Backend.Training.Riders;
using Sydenor.UI.Common.AltitudeChart;
using PeldaRia.Utils.Units;

namespace Sydenor.UI.Training.AltitudeChart
{
    public class DetailAltitudeChartController : AltitudeChartController
    {
        private IReadOnlyList<RouteGeometryPointData> geometry;

        /// <summary>
        /// chartView comes from the base class; the `as` cast yields null if it holds another view
        /// type.
        /// </summary>
        private DetailAltitudeChartView view => chartView as DetailAltitudeChartView;

        public override void SetData(RouteDetail data, UnitSystem unitSystem, bool omniMode, bool timeTrial = false)
        {
            UnitSystem = unitSystem;
            geometry = data.Geometry;

            view.SetRoute(data);
            if (!omniMode)
            {
                // Omni mode never hands the view a slope-change list, so no slope-change markers
                // are drawn.
                view.SetSlopeChanges(CalculateSlopeChanges());
            }
            view.UpdateChart(0);
        }

        public void UpdateChart(IRouteRider followedRider)
        {
            if (!view.Active)
            {
                return;
            }
            
            if (followedRider == null)
            {
                return;
            }
            
            view.UpdateChart(followedRider.RouteDistance);

            // The pin takes the followed rider's color only in spectator mode; otherwise it keeps
            // the color it already has.
            if (SpectatorMode)
            {
                view.SetFollowedRiderColor(followedRider.UserColor);
            }
        }

        public void HideFollowedRiderPin()
        {
            view.MainRiderPin.Active = false;
        }

        /// <summary>
        /// Records a point index when its segment slope differs from the last recorded slope by at
        /// least 0.001, which is 0.1 percentage point. Because the comparison is against the last
        /// recorded slope and not the neighbor, slow drift adds up: slopes 0.0200, 0.0205, 0.0211
        /// record only the third. Indices are added in increasing order, which the view's binary
        /// search relies on.
        /// </summary>
        private List<int> CalculateSlopeChanges()
        {
            List<int> changes = new List<int>();

            var previousSlope = RouteUtils.GetSlopeAtSegment(geometry, 0);
            for (int i = 1; i < geometry.Count - 1; i++)
            {
                var currentSlope = RouteUtils.GetSlopeAtSegment(geometry, i);
                if (System.Math.Abs(previousSlope - currentSlope) * 100 >= 0.1)
                {
                    changes.Add(i);
                    previousSlope = currentSlope;
                }
            }

            return changes;
        }
    }
}
