/*
 * Places and turns a camera that follows the main rider on a georeferenced map. Init must run
 * first: it stores the georeference, sets the starting height and adds the Camera component. Each
 * UpdateCameraPosition finds the first route point past the rider's distance and turns the camera
 * toward it, or to a fixed yaw of 0, with a 60-degree pitch. It then places the camera above the
 * rider and pulls it back along that rotation. ZoomCamera changes the height that later
 * positioning calls use.
 */
using System.Collections.Generic;
using CesiumForUnity;
using NLog;
using PeldaRia.Logging;
using Sydenor.Backend.Route.Model;
using UnityEngine;

namespace Sydenor.UI.Training.Map
{
    /// <summary>
    /// The map's follow camera: it hovers above and behind the main rider, facing along the route
    /// (or north when asked), at a height the rider zooms in steps between the limits.
    /// </summary>
    public class MapCameraController : MonoBehaviour
    {
        private static readonly ILogger Log = SydenorLogger.GetLogger();

        private const float ZoomStep = 1.5f;
        private const float MinElevation = 50f;
        private const float MaxElevation = 5000f;

        private CesiumGeoreference georeference;
        private List<Vector3> routePoints;
        private IReadOnlyList<RouteGeometryPointData> routeGeometry;
        private float elevation;

        public float DefaultCameraElevation { get; } = 400f;
        public Transform CameraTransform => transform;

        public void Init(CesiumGeoreference cesiumGeoreference)
        {
            georeference = cesiumGeoreference;
            elevation = DefaultCameraElevation;
            gameObject.AddComponent<Camera>();
        }

        public void ZoomCamera(bool zoomIn)
        {
            // Each step divides or multiplies the height by 1.5 and clamps it to 50–5000. From
            // 400, zooming in gives about 266.7; from 4000, zooming out gives 6000, which is
            // clamped to 5000.
            elevation = Mathf.Clamp(zoomIn ? elevation / ZoomStep : elevation * ZoomStep, MinElevation, MaxElevation);
            Log.Debug("Map zoom {Direction}: camera {Elevation:0.#} m above the rider", zoomIn ? "in" : "out", elevation);
        }

        public void SetCameraPosition(double longitude, double latitude, double altitude)
        {
            // Puts the camera straight above the point by the current height, without the
            // pull-back used while following.
            transform.position = georeference.TransformLonLatHeightToUnity(longitude, latitude, altitude) + Vector3.up * elevation;
        }

        public void SetRoutePoints(List<Vector3> pointsInUnitySpace, IReadOnlyList<RouteGeometryPointData> geometry)
        {
            routePoints = pointsInUnitySpace;
            routeGeometry = geometry;
        }

        public void SetCameraRotation(Vector3 from, Vector3 to, bool keepNorthUp)
        {
            transform.rotation = Heading(from, to, keepNorthUp);
        }

        public void UpdateCameraPosition(Vector3 riderPosition, double riderDistance, float riderAltitudeOffset, bool keepNorthUp)
        {
            var ahead = AheadOf(riderDistance);
            // When no route point lies ahead, the camera faces along +Z.
            var rotation = Heading(riderPosition, ahead ?? riderPosition + Vector3.forward, keepNorthUp);
            transform.rotation = rotation;
            // The pull-back uses the pitched forward vector, so it also lifts the camera. At
            // height 400 with no offset, the camera ends about 573 up and 100 back horizontally.
            transform.position = riderPosition + Vector3.up * (elevation + riderAltitudeOffset) - rotation * Vector3.forward * (elevation * 0.5f);
        }

        private Vector3? AheadOf(double distance)
        {
            if (routePoints == null || routeGeometry == null)
            {
                return null;
            }
            // Walks both lists in step and stops at the shorter one, since routePoints[i] is taken
            // as the point for routeGeometry[i].
            for (var i = 0; i < routeGeometry.Count && i < routePoints.Count; i++)
            {
                // Returns the first point strictly past the distance. A rider at or past the last
                // point gets null.
                if (routeGeometry[i].Distance > distance)
                {
                    return routePoints[i];
                }
            }
            return null;
        }

        private static Quaternion Heading(Vector3 from, Vector3 to, bool keepNorthUp)
        {
            if (keepNorthUp)
            {
                // North-up keeps the yaw at 0 and uses the same 60° pitch.
                return Quaternion.Euler(60f, 0f, 0f);
            }
            // The yaw comes from the horizontal offset only. Atan2(dx, dz) gives 0° toward +Z and
            // 90° toward +X, e.g. dx = 1 and dz = 1 give 45°.
            var yaw = Mathf.Atan2(to.x - from.x, to.z - from.z) * Mathf.Rad2Deg;
            return Quaternion.Euler(60f, yaw, 0f);
        }
    }
}
