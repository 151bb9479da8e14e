using System;

namespace Sydenor.Backend.Utils.Maths
{
    public static class MultiLapRouteUtils
    {
        /// <summary>The position on the lap for a distance ridden over several laps of lapLength.</summary>
        public static double GetLapDistance(double routeDistance, double lapLength)
        {
            if (lapLength <= 0 || routeDistance <= 0)
            {
                return Math.Max(0, routeDistance);
            }

            return routeDistance % lapLength;
        }
    }
}
