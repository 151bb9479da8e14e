/*
 * Static helpers that work out facts about a route's elevation profile, its video sets and its
 * splits. Geometry is a list of points sorted by ascending Distance. IndexOfPointForDistance
 * binary-searches that list, and GetAltitude, GetSlope and NormalizeGeometry build on the index it
 * returns. GetAscentTier sets the vertical scale that NormalizeGeometry uses. The video helpers
 * choose among a route's video sets and use only optical-flow sets whenever any exist.
 * InitSplitsFromRoute turns a route's splits into a sorted list that, when not empty, ends in a
 * split marked as the finish.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NLog;
using Sydenor.Backend.Common.Extensions;
using Sydenor.Backend.Logging;
using Sydenor.Backend.Route.Detail;
using Sydenor.Backend.Route.Model;
using Sydenor.Backend.Translation;
using PeldaRia.GeoMaths;
using PeldaRia.Logging;
using PeldaRia.Maths;
using PeldaRia.Trajectories;
using PeldaRia.Utils;

namespace Sydenor.Backend.Route
{
    public static class RouteUtils
    {
        /// <summary>
        /// Orders geometry points by Distance alone. IndexOfPointForDistance passes it to
        /// BinarySearch, so a geometry list must already be sorted by ascending Distance for
        /// lookups to be right.
        /// </summary>
        public class GeometryDistanceComparator : IComparer<RouteGeometryPointData>
        {
            public int Compare(
                RouteGeometryPointData x,
                RouteGeometryPointData y)
            {
                return x.Distance.CompareTo(y.Distance);
            }
        }

        private static readonly ILogger Log = SydenorLogger.GetLogger();

        private static bool Debug => Log.IsDebugEnabled;

        /// <summary>
        /// Two splits count as the same when their DistanceMeters are exactly equal, and the hash
        /// is built from that value only, so InitSplitsFromRoute can drop splits placed at the same
        /// distance.
        /// </summary>
        private class RouteSplitDataEqualityComparer : IEqualityComparer<RouteSplitData>
        {
            public bool Equals(RouteSplitData s1, RouteSplitData s2)
            {
                if (ReferenceEquals(s1, s2))
                {
                    return true;
                }

                if (s1 == null || s2 == null)
                {
                    return false;
                }

                return s1.DistanceMeters == s2.DistanceMeters;
            }

            public int GetHashCode(RouteSplitData split)
            {
                return HashCode.Combine(split.DistanceMeters);
            }
        }

        /// <summary>
        /// Coarse climb class from GetAscentTier, which NormalizeGeometry maps to a vertical scale
        /// factor.
        /// </summary>
        public enum AscendTier
        {
            Zero,
            Flat,
            Hilly,
            Mountain
        }

        private static readonly RouteSplitDataEqualityComparer SplitDataComparer = new RouteSplitDataEqualityComparer();

        /// <summary>
        /// Shared search key: IndexOfPointForDistance overwrites its Distance before each
        /// BinarySearch, so its value only means something during that call.
        /// </summary>
        private static readonly RouteGeometryPointData RouteGeometryPoint = new RouteGeometryPointData();
        public static readonly GeometryDistanceComparator DistanceComparator = new GeometryDistanceComparator();

        /// <summary>
        /// Returns the altitude at a route distance. At or before the first point it returns the
        /// first altitude, and past the last point the last altitude. Otherwise InverseLerp places
        /// the distance between points index-1 and index, and Lerp blends their altitudes. Example:
        /// points at 0 m and 100 m with distance 50 give index 1, so those two points are used.
        /// </summary>
        public static double GetAltitude(
            IReadOnlyList<RouteGeometryPointData> geometry,
            double distance)
        {
            int index = IndexOfPointForDistance(geometry, distance);

            if (index == 0)
            {
                return geometry[0].Altitude;
            }

            if (index == geometry.Count)
            {
                return geometry[^1].Altitude;
            }

            double segment = VTMath.InverseLerp(geometry[index - 1].Distance, geometry[index].Distance, distance);
            return VTMath.Lerp(geometry[index - 1].Altitude, geometry[index].Altitude, segment);
        }

        /// <summary>
        /// Returns the slope of the segment that holds the distance. A distance at or before the
        /// first point uses the first segment, which needs at least two points. A distance past the
        /// last point gives 0. A distance exactly on point k uses segment k-1, the segment that
        /// ends there.
        /// </summary>
        public static double GetSlope(
            IReadOnlyList<RouteGeometryPointData> geometry,
            double distance)
        {
            int index = IndexOfPointForDistance(geometry, distance);

            if (index == 0)
            {
                return GetSlopeAtSegment(geometry, 0);
            }

            if (index == geometry.Count)
            {
                return 0d;
            }

            return GetSlopeAtSegment(geometry, index - 1);
        }
        
        /// <summary>
        /// Slope from point index to point index+1 is the altitude change divided by the distance
        /// change, so 10 m gained over 200 m gives 0.05. Index must be below Count - 1. A segment
        /// with no length returns 0 instead of dividing by zero.
        /// </summary>
        public static double GetSlopeAtSegment(
            IReadOnlyList<RouteGeometryPointData> geometry,
            int index)
        {
            RouteGeometryPointData geometryStart = geometry[index];
            RouteGeometryPointData geometryEnd = geometry[index + 1];

            double distanceDifference = geometryEnd.Distance - geometryStart.Distance;
            return Math.Abs(distanceDifference) < double.Epsilon
                ? 0d
                : (geometryEnd.Altitude - geometryStart.Altitude) / distanceDifference;
        }

        /// <summary>
        /// Lowest altitude in the geometry, or NaN for an empty list so callers can tell there was
        /// no data.
        /// </summary>
        public static double MinAltitude(
            IReadOnlyList<RouteGeometryPointData> geometry)
        {
            if (geometry.Any() == false)
            {
                return double.NaN;
            }

            double min = double.MaxValue;

            foreach (RouteGeometryPointData geometryPoint in geometry)
            {
                if (geometryPoint.Altitude < min)
                {
                    min = geometryPoint.Altitude;
                }
            }

            return min;
        }

        /// <summary>
        /// Highest altitude, or NaN for an empty list, in the same way as MinAltitude.
        /// </summary>
        public static double MaxAltitude(
            IReadOnlyList<RouteGeometryPointData> geometry)
        {
            if (geometry.Any() == false)
            {
                return double.NaN;
            }

            double max = double.MinValue;

            foreach (RouteGeometryPointData geometryPoint in geometry)
            {
                if (geometryPoint.Altitude > max)
                {
                    max = geometryPoint.Altitude;
                }
            }

            return max;
        }

        /// <summary>
        /// Classes the climb by metres ascended per 100 km of route, taking the last point's
        /// Distance as the route length, so an empty list throws from Last. A profile whose highest
        /// and lowest points are equal is Zero whatever ascendedMeters is. Example: 500 m climbed
        /// over 50,000 m gives 500 * 2 = 1000, which falls in Hilly (700 up to 1500).
        /// </summary>
        public static AscendTier GetAscentTier(
            IReadOnlyList<RouteGeometryPointData> geometry,
            int ascendedMeters)
        {
            double min = MinAltitude(geometry);
            double height = MaxAltitude(geometry) - min;
            double distance = geometry.Last().Distance;
            if (height <= 0)
            {
                return AscendTier.Zero;
            }

            double ascendPerHundred = ascendedMeters * (100000 / distance);
            var tier = ascendPerHundred switch
            {
                < 700 => AscendTier.Flat,
                < 1500 => AscendTier.Hilly,
                _ => AscendTier.Mountain
            };
            
            return tier;
        }

        /// <summary>
        /// Samples the profile into width evenly spaced bins for a chart. The first bin sits at
        /// distance 0 and the last at the final point's distance. Each height is scaled by the tier
        /// factor and by 1 - e^(-0.05 * altitude range), which shrinks small ranges: 10 m gives
        /// about 0.39 and 100 m about 0.99. Example: Flat tier with a 100 m range puts the top bin
        /// near 0.3, and the later lift moves the bins to roughly 0.7 to 1.0.
        /// </summary>
        public static float[] NormalizeGeometry(
            IReadOnlyList<RouteGeometryPointData> geometry,
            int width,
            int ascendedMeters)
        {
            AscendTier ascentTier = GetAscentTier(geometry, ascendedMeters);
            float ascensionClamp = ascentTier switch
            {
                AscendTier.Zero => 0,
                AscendTier.Flat => 0.3f,
                AscendTier.Hilly => 0.7f,
                AscendTier.Mountain => 1,
                _ => 0
            };

            // Keeps the first point and drops later points at zero or negative distance, so
            // repeated start points change neither the search nor the altitude range. The tier
            // above still comes from the unfiltered list.
            List<RouteGeometryPointData> geometryList = geometry.Where((t, i) => i == 0 || t.Distance > 0).ToList();

            double minAltitude = MinAltitude(geometryList);
            double altitudeDifference = MaxAltitude(geometryList) - minAltitude;
            double meterDistanceBetweenBins =
                geometryList.Last().Distance / (width - 1);

            var bins = new float[width];
            
            float altMax = 0f;
            for (int i = 0; i < width; i++)
            {
                // With no altitude range every bin stays 0 here and altMax stays 0, so the lift
                // below turns every bin into 1.
                if (altitudeDifference <= 0)
                {
                    bins[i] = 0;
                    continue;
                }
                
                double pos = i * meterDistanceBetweenBins;
                double alt = GetAltitude(geometryList, pos);
                bins[i] = (float)((alt - minAltitude) / altitudeDifference * ascensionClamp *
                                  (1 - Math.Exp(-0.05f *
                                                altitudeDifference))); // Normalization between the lower and the highest point

                if (altMax < bins[i])
                {
                    altMax = bins[i];
                }
            }

            for (int i = 0; i < bins.Length; i++)
            {
                //We need to position the graph in the highest position, it doesn't change any altitude put moves the bins up the chart
                //(Bins are from 0.0 to 1.0, where 1.0 is the highest altitudeDifference)
                bins[i] += 1 - altMax;
            }

            return bins;
        }

        
        
        /**
         * NOTE: Imagine that we are always between two geometry points. Distance specifies the exact location between the two points.
         * The index is always the index of the point that is ahead of the distance. IndexOfPointForDistance(-1.0) is in fact 0 (first point).
         */
        public static int IndexOfPointForDistance(
            IReadOnlyList<RouteGeometryPointData> geometry,
            double distance)
        {
            RouteGeometryPoint.Distance = distance;
            int index = geometry.ToListIfNeeded().BinarySearch(RouteGeometryPoint, DistanceComparator);
            // BinarySearch returns the index of a match, or the complement of the insertion point
            // when there is none. Flipping it gives the first point with a greater Distance, so
            // results run from 0 to Count. Example: distances 0, 100, 200 with 150 give 2, and
            // exactly 100 gives 1.
            return index < 0 ? ~index : index;
        }

        /// <summary>
        /// Copies each geometry point into a GeoPoint of latitude, longitude and altitude. Its
        /// distance goes into a parallel list at the same index, and both lists are loaded into a
        /// new Trajectory.
        /// </summary>
        public static Trajectory TrajectoryForRoute(
            RouteDetail route)
        {
            var trajectory = new Trajectory();

            var points = new List<GeoPoint>();
            var distances = new List<double>();
            foreach (RouteGeometryPointData pointData in route.Geometry)
            {
                points.Add(new GeoPoint(pointData.Latitude, pointData.Longitude, pointData.Altitude));
                distances.Add(pointData.Distance);
            }

            trajectory.Load(points, distances);
            
            return trajectory;
        }

        /// <summary>
        /// Picks the highest-quality set that does not exceed the request, or else the lowest
        /// quality available. Example: with sets 720, 1080 and 1440, a request of 1200 gives 1080
        /// and a request of 480 gives 720. Null input and an empty list both return null.
        /// </summary>
        public static RouteVideoSetData GetVideoForQuality(
            IReadOnlyList<RouteVideoSetData> videos,
            int quality)
        {
            if (videos == null)
            {
                return null;
            }

            bool isOFlow = videos.Any(v => v.IsOpticalFlow);
            var videoSet = videos.Where(v => v.IsOpticalFlow == isOFlow).ToList();
            var resultSet = videoSet
                .Where(v => v.Quality <= quality)
                .OrderByDescending(q => q.Quality)
                .FirstOrDefault();
            return resultSet ?? videoSet.OrderBy(q => q.Quality).FirstOrDefault();
        }
        
        public static RouteVideoSetData GetVideoForQuality(
            RouteDetail route,
            int quality)
        {
            return GetVideoForQuality(route.VideoSet, quality);
        }

        /// <summary>
        /// Lists the sets up to highestQuality in ascending quality, with the same optical-flow
        /// preference as GetVideoForQuality. The list is empty when none qualify and null only for
        /// null input.
        /// </summary>
        public static List<RouteVideoSetData> GetVideos(
            IReadOnlyList<RouteVideoSetData> videos, int highestQuality = 1440)
        {
            if (videos == null)
            {
                return null;
            }
            bool isOFlow = videos.Any(v => v.IsOpticalFlow);
            return videos.Where(v => v.IsOpticalFlow == isOFlow && v.Quality <= highestQuality).OrderBy(q => q.Quality).ToList();
        }
        
        public static List<RouteVideoSetData> GetVideos(
            RouteDetail route, int highestQuality = 1440)
        {
            return GetVideos(route.VideoSet, highestQuality);
        }

        /// <summary>
        /// Splits past the route length are dropped. When no splits remain, a route that is not a
        /// race gets an empty list, while a race gets a single finish split.
        /// </summary>
        public static List<RouteSplitData> InitSplitsFromRoute(
            RouteDetail routeDetail,
            bool isRace = false)
        {
            List<RouteSplitData> splits = (routeDetail.Splits != null
                ? routeDetail.Splits.OrderBy(s => s.DistanceMeters).ToList()
                : new List<RouteSplitData>())!;
            splits.RemoveAll(s => s.DistanceMeters > routeDetail.RouteOverview.DistanceMeters);

            // Splits are in ascending order, first split = first, last = last.
            if (splits.IsNullOrEmpty() && !isRace)
            {
                return new List<RouteSplitData>();
            }

            // Add the last split to the list if it doesn't already exist
            // There can be a small error so let's round up the value
            if (splits.IsNullOrEmpty() ||
                Math.Abs(splits.Last().DistanceMeters - routeDetail.RouteOverview.DistanceMeters) > 0.1)
            {
                // The finish takes its coordinates from the last geometry point, or 0 when the
                // geometry is empty. It lands after every remaining split, because those all sit
                // more than 0.1 m short of the route length.
                var finish = new RouteSplitData
                {
                    DistanceMeters = routeDetail.RouteOverview.DistanceMeters,
                    Latitude = routeDetail.Geometry.LastOrDefault()?.Latitude ?? 0,
                    Longitude = routeDetail.Geometry.LastOrDefault()?.Longitude ?? 0,
                    Name = I18n.Route.Get("Finish", true),
                    IsFinish = true
                };
                splits.Add(finish);
            }

            // Route which doesn't have any lap splits
            var lastSplit = splits.Last();
            // On multi-lap routes the final split must close a lap, and it is given the count of
            // splits already marked as lap finishes.
            if (routeDetail.SupportedOptions.MultiLap && lastSplit.IsLapFinish == false)
            {
                var lastLap = splits.Count(s => s.IsLapFinish);
                lastSplit.SetLapFinish(true, lastLap);
            }

            // Mark the last split as a route finish, even in automatic races
            lastSplit.IsFinish = true;

            int splitsCountBefore = splits.Count;
            // Distinct keeps the first split seen at each distance, so the split kept at the final
            // distance may not be lastSplit.
            splits = splits.Distinct(SplitDataComparer).ToList();
            // The final split carries the finish flags, so it replaces its duplicate at the end.
            splits[^1] = lastSplit;
            if (splitsCountBefore > splits.Count)
            {
                // The warning goes through OncePerApp keyed by the route id; when that call
                // returns null, nothing is logged.
                Log.OncePerApp("SplitDuplicity", routeDetail.Id)?.Warn(
                    "Duplicate splits exist in route {RouteId} - {RouteName}", routeDetail.Id,
                    routeDetail.RouteOverview.Name);
            }

            // The result is sorted by ascending DistanceMeters.
            splits = splits.OrderBy(s => s.DistanceMeters).ToList();
            return splits;
        }
    }
}
