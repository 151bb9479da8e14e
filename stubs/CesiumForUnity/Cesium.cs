// Stand-in for Cesium for Unity: the georeference and WGS84 ellipsoid do their coordinate maths; tilesets, overlays, sub-scenes and credits hold their settings and draw nothing.
using System;
using System.Threading.Tasks;
using Unity.Mathematics;
using UnityEngine;

namespace CesiumForUnity
{
    public static class CesiumWgs84Ellipsoid
    {
        private const double A = 6378137.0;
        private const double F = 1 / 298.257223563;
        private const double E2 = F * (2 - F);
        private const double Deg = Math.PI / 180;

        // (longitude, latitude, height) in degrees and metres to Earth-centred, Earth-fixed metres.
        public static double3 LongitudeLatitudeHeightToEarthCenteredEarthFixed(double3 lonLatHeight)
        {
            double lon = lonLatHeight.x * Deg, lat = lonLatHeight.y * Deg, h = lonLatHeight.z;
            var n = A / Math.Sqrt(1 - E2 * Math.Sin(lat) * Math.Sin(lat));
            return new double3((n + h) * Math.Cos(lat) * Math.Cos(lon), (n + h) * Math.Cos(lat) * Math.Sin(lon), (n * (1 - E2) + h) * Math.Sin(lat));
        }

        public static double3 EarthCenteredEarthFixedToLongitudeLatitudeHeight(double3 ecef)
        {
            var p = Math.Sqrt(ecef.x * ecef.x + ecef.y * ecef.y);
            var lon = Math.Atan2(ecef.y, ecef.x);
            var lat = Math.Atan2(ecef.z, p * (1 - E2));
            double h = 0;
            for (var i = 0; i < 10; i++)
            {
                var n = A / Math.Sqrt(1 - E2 * Math.Sin(lat) * Math.Sin(lat));
                h = Math.Abs(Math.Cos(lat)) > 1e-12 ? p / Math.Cos(lat) - n : Math.Abs(ecef.z) - n * (1 - E2);
                lat = Math.Atan2(ecef.z, p * (1 - E2 * n / (n + h)));
            }
            return new double3(lon / Deg, lat / Deg, h);
        }
    }

    // Places the Unity origin at a longitude/latitude/height, with x east, y up and z north.
    public class CesiumGeoreference : MonoBehaviour
    {
        private double3 originEcef = CesiumWgs84Ellipsoid.LongitudeLatitudeHeightToEarthCenteredEarthFixed(new double3(0, 0, 0));
        private double3 east = new double3(0, 1, 0), north = new double3(0, 0, 1), up = new double3(1, 0, 0);

        /// <summary>
        /// In Cesium for Unity, longitude, latitude and height can each be set, and setting one
        /// moves the origin. Here they are read-only and change only through
        /// SetOriginLongitudeLatitudeHeight.
        /// </summary>
        public double longitude { get; private set; }
        public double latitude { get; private set; }
        public double height { get; private set; }

        public void SetOriginLongitudeLatitudeHeight(double longitude, double latitude, double height)
        {
            this.longitude = longitude;
            this.latitude = latitude;
            this.height = height;
            originEcef = CesiumWgs84Ellipsoid.LongitudeLatitudeHeightToEarthCenteredEarthFixed(new double3(longitude, latitude, height));
            double lon = longitude * Math.PI / 180, lat = latitude * Math.PI / 180;
            east = new double3(-Math.Sin(lon), Math.Cos(lon), 0);
            north = new double3(-Math.Sin(lat) * Math.Cos(lon), -Math.Sin(lat) * Math.Sin(lon), Math.Cos(lat));
            up = new double3(Math.Cos(lat) * Math.Cos(lon), Math.Cos(lat) * Math.Sin(lon), Math.Sin(lat));
        }

        public double3 TransformEarthCenteredEarthFixedPositionToUnity(double3 earthCenteredEarthFixed)
        {
            var d = earthCenteredEarthFixed - originEcef;
            return new double3(Dot(d, east), Dot(d, up), Dot(d, north));
        }

        public double3 TransformUnityPositionToEarthCenteredEarthFixed(double3 unityPosition) =>
            originEcef + east * unityPosition.x + up * unityPosition.y + north * unityPosition.z;

        private static double Dot(double3 a, double3 b) => a.x * b.x + a.y * b.y + a.z * b.z;
    }

    public enum CesiumDataSource
    {
        FromCesiumIon,
        FromUrl,
        FromEllipsoid
    }

    public enum Cesium3DTilesetLoadType
    {
        Unknown,
        CesiumIon,
        TilesetJson
    }

    public struct Cesium3DTilesetLoadFailureDetails
    {
        public Cesium3DTileset tileset;
        public Cesium3DTilesetLoadType type;
        public long httpStatusCode;
        public string message;
    }

    public delegate void Cesium3DTilesetLoadFailureDelegate(Cesium3DTilesetLoadFailureDetails details);

    public class CesiumSampleHeightResult
    {
        public double3[] longitudeLatitudeHeightPositions;
        public bool[] sampleSuccess;
        public string[] warnings;
    }

    public class Cesium3DTileset : MonoBehaviour
    {
        // Nothing is loaded here, so no load fails and the event is never raised.
        public static event Cesium3DTilesetLoadFailureDelegate OnCesium3DTilesetLoadFailure;

        public bool createPhysicsMeshes { get; set; } = true;
        public long ionAssetID { get; set; }
        public CesiumDataSource tilesetSource { get; set; } = CesiumDataSource.FromCesiumIon;
        public float maximumScreenSpaceError { get; set; } = 16;
        public uint maximumSimultaneousTileLoads { get; set; } = 20;
        public long maximumCachedBytes { get; set; } = 256 * 1024 * 1024;
        public bool preloadAncestors { get; set; } = true;
        public bool preloadSiblings { get; set; } = true;
        public uint loadingDescendantLimit { get; set; } = 20;

        // Nothing is streamed here, so loading is always complete.
        public float ComputeLoadProgress() => 100;

        // No terrain is loaded here, so every sample fails and the positions come back as given.
        public Task<CesiumSampleHeightResult> SampleHeightMostDetailed(params double3[] longitudeLatitudeHeightPositions) =>
            Task.FromResult(new CesiumSampleHeightResult
            {
                longitudeLatitudeHeightPositions = (double3[])longitudeLatitudeHeightPositions.Clone(),
                sampleSuccess = new bool[longitudeLatitudeHeightPositions.Length],
                warnings = new[] { "No terrain data is loaded." }
            });
    }

    public class CesiumIonRasterOverlay : MonoBehaviour
    {
        public long ionAssetID { get; set; }
    }

    public class CesiumSubScene : MonoBehaviour
    {
        public double activationRadius { get; set; } = 1000;
        /// <summary>
        /// As with the georeference, these are settable in Cesium for Unity but change only through
        /// SetOriginLongitudeLatitudeHeight in this stub.
        /// </summary>
        public double longitude { get; private set; }
        public double latitude { get; private set; }
        public double height { get; private set; }

        public void SetOriginLongitudeLatitudeHeight(double longitude, double latitude, double height)
        {
            this.longitude = longitude;
            this.latitude = latitude;
            this.height = height;
        }
    }

    public class CesiumCreditSystem : MonoBehaviour
    {
        private static CesiumCreditSystem defaultCreditSystem;

        public static CesiumCreditSystem GetDefaultCreditSystem() =>
            defaultCreditSystem ? defaultCreditSystem : defaultCreditSystem = new GameObject("CesiumCreditSystemDefault").AddComponent<CesiumCreditSystem>();
    }
}
