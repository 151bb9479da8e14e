#nullable enable

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CesiumForUnity;
using NLog;
using PeldaRia.Logging;
using Sydenor.Backend.Route.Model;
using Sydenor.UI.UIToolkit.Common.Graph;
using Unity.Mathematics;
using UnityEngine;

namespace Sydenor.UI.Training.Map
{
    public static class CesiumMapUtils
    {
        private static readonly NLog.ILogger Log = SydenorLogger.GetLogger();

        /// <summary>
        /// Take longitude, latitude and height (in meters) as passed into e.g.
        /// CesiumGeoreference.TransformLongitudeLatitudeHeightPositionToUnity,
        /// in order to return the Unity world space coordinate of that position. 
        /// </summary>
        public static Vector3 TransformLonLatHeightToUnity(this CesiumGeoreference georeference, double longitude, double latitude, double height)
        {
            double3 longitudeLatitudeHeight = new double3(longitude, latitude, height);
            // The ellipsoid conversion happens in double precision, and the result is cast to
            // float only at the end, which loses precision far from the georeference origin.
            double3 earthCenteredEarthFixedPosition =  CesiumWgs84Ellipsoid.LongitudeLatitudeHeightToEarthCenteredEarthFixed(longitudeLatitudeHeight);

            double3 unityPositionDouble3 =
                georeference.TransformEarthCenteredEarthFixedPositionToUnity(earthCenteredEarthFixedPosition);

            Vector3 unityPositionVector3 = new Vector3(
                (float)unityPositionDouble3.x,
                (float)unityPositionDouble3.y,
                (float)unityPositionDouble3.z);

            return unityPositionVector3;
        }

        /// <summary>
        /// Convert a Unity world-space point into geographic coordinates
        /// (longitude / latitude / height), using the same CesiumGeoreference
        /// as the tileset. 
        /// </summary>
        public static double3 TransformUnityPositionToLonLatHeight(this CesiumGeoreference georeference, Vector3 unityPos)
        {
            double3 ecef =
                georeference.TransformUnityPositionToEarthCenteredEarthFixed(
                    new double3(unityPos.x, unityPos.y, unityPos.z));

            double3 lonLatHeight =
                CesiumWgs84Ellipsoid.EarthCenteredEarthFixedToLongitudeLatitudeHeight(ecef);
            return lonLatHeight;
        }

        /// <summary>
        /// Snap all route geometry points to the terrain surface in-place.
        /// Each point's Altitude is replaced with the height sampled from the
        /// Cesium tileset (most detailed LOD), preserving longitude and latitude.
        /// </summary>
        public static async Task SnapAllPointsToTerrainAsync(this IReadOnlyList<RouteGeometryPointData> geometry,
            Cesium3DTileset tileset)
        {
            // Build positions array for sampling
            double3[] positions = new double3[geometry.Count];
            // Height 0 is only a placeholder; sampling replaces it.
            for (int i = 0; i < positions.Length; i++)
            {
                positions[i] = new double3(geometry[i].Longitude, geometry[i].Latitude, 0.0);
            }

            // Sample terrain heights from the globe tileset
            CesiumSampleHeightResult sampleResult = await tileset.SampleHeightMostDetailed(positions);

            // An empty result leaves every altitude as it was and logs nothing.
            if (sampleResult.longitudeLatitudeHeightPositions.Length > 0)
            {
                int failedCount = 0;
                for (int i = 0; i < positions.Length; i++)
                {
                    // Points whose sample fails keep their old altitude.
                    if (sampleResult.sampleSuccess[i])
                    {
                        // Replace altitude with actual terrain height
                        double terrainHeight = sampleResult.longitudeLatitudeHeightPositions[i].z;
                        geometry[i].Altitude = terrainHeight;
                    }
                    else
                    {
                        failedCount++;
                    }
                }

                if (failedCount > 0)
                {
                    Log.Warn($"Failed to snap {failedCount} points to terrain.");
                }
            }
        }
        
        /// <summary>
        /// Sets the altitude of all route geometry points to zero.
        /// </summary>
        public static void ResetAltitudeToZero(this IReadOnlyList<RouteGeometryPointData> geometry)
        {
            foreach (RouteGeometryPointData pointData in geometry)
            {
                pointData.Altitude = 0;
            }
        }
        
        /// <summary>
        /// Convert route geometry points to Unity world positions with terrain offset applied.
        /// </summary>
        public static List<Vector3> ConvertRoutePointsToUnityPositions(this IReadOnlyList<RouteGeometryPointData> geometry, CesiumGeoreference cesiumGeoreference, double heightDifference = 0)
        {
            var positions = new List<Vector3>();
            foreach (var pointData in geometry)
            {
                var position = cesiumGeoreference.TransformLonLatHeightToUnity(pointData.Longitude, pointData.Latitude, pointData.Altitude + heightDifference);
                positions.Add(position);
            }
            return positions;
        }

        public static List<Color> GetSlopeSegmentColorsFromRoute(this IReadOnlyList<RouteGeometryPointData> routeGeometry)
        {
            var colors = new List<Color>();

            // Produces one colour per point, each coloured by the slope to the next point.
            for (var i = 0; i < routeGeometry.Count; i++)
            {
                // Determine the color based on elevation change
                if (i >= routeGeometry.Count - 1)
                {
                    // For the last point, use the previous color
                    colors.Add(colors[i - 1]);
                }
                else
                {
                    var nextPoint = routeGeometry[i + 1];
                    var curPoint = routeGeometry[i];

                    var color = RouteGraphPainter.RouteSlopeColor(curPoint.Altitude, nextPoint.Altitude,
                        nextPoint.Distance - curPoint.Distance);
                    colors.Add(color);
                }
            }


            return colors;
        }

        /// <summary>
        /// Returns new point objects, so later in-place snapping or resetting leaves the source
        /// geometry unchanged.
        /// </summary>
        public static IReadOnlyList<RouteGeometryPointData> CopyGeometry(this IReadOnlyList<RouteGeometryPointData> geometry)
        {
            return geometry.Select(routeGeometryPointData => new RouteGeometryPointData()
            {
                Latitude = routeGeometryPointData.Latitude,
                Longitude = routeGeometryPointData.Longitude,
                Distance = routeGeometryPointData.Distance,
                Altitude = routeGeometryPointData.Altitude
            }).ToList();
        }
    }
}
