/*
 * Keeps a marker controller for each rider of a route training, keyed by rider id, and computes
 * each marker's world position from the route geometry. Init supplies the georeference, the camera
 * and the default camera height. Configure supplies the geometry. InitTraining supplies the
 * training and the friend and leader ids used to classify riders. UpdateRiders then brings the
 * dictionary in line with the training's riders and can reposition all of them. The main rider's
 * controller is the same object in MainRiderController and in the dictionary.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CesiumForUnity;
using Sydenor.Backend.Friend.Model;
using Sydenor.Backend.Route.Model;
using Sydenor.Backend.Training;
using Sydenor.Backend.Training.Customization;
using Sydenor.Backend.Training.Riders;
using UnityEngine;

namespace Sydenor.UI.Training.Map
{
    /// <summary>
    /// The rider markers on the map. Each rider is placed on the route line at its lap distance,
    /// found between the two route points around it; friends and the group leader are marked as
    /// friend riders.
    /// </summary>
    public class MapRidersManager : MonoBehaviour
    {
        /// <summary>One rider's marker: where it is and how far along the route.</summary>
        public class MapRiderController
        {
            public IRouteRider Rider { get; set; }
            public MapRiderType Type { get; set; }
            public Vector3 RiderPosition { get; set; }
            public double RiderDistance { get; set; }
            public float RiderAltitudeOffset { get; set; }
            public bool TitleVisible { get; set; }

            private readonly float defaultCameraElevation;

            /// <summary>
            /// The default height is copied when the controller is made. A controller made before
            /// Init gets 0, and its distance ratio is then always 1.
            /// </summary>
            public MapRiderController(float defaultCameraElevation) => this.defaultCameraElevation = defaultCameraElevation;

            /// <summary>Camera distance over the default camera elevation (1 at the default zoom).</summary>
            public float GetDistanceRatioToCamera(Vector3 cameraPosition, Vector3 riderPosition) =>
                defaultCameraElevation > 0 ? Vector3.Distance(cameraPosition, riderPosition) / defaultCameraElevation : 1;
        }

        /// <summary>
        /// Keyed by rider id. The main rider's entry is the same object as MainRiderController.
        /// </summary>
        private readonly Dictionary<int, MapRiderController> riders = new Dictionary<int, MapRiderController>();
        private CesiumGeoreference georeference;
        private Transform cameraTransform;
        private float defaultCameraElevation;
        private IReadOnlyList<RouteGeometryPointData> geometry;
        private RouteTraining training;
        /// <summary>
        /// Starts empty so riders can be classified even before InitTraining runs.
        /// </summary>
        private HashSet<string> friendUids = new HashSet<string>();
        private string leaderFirebaseUid;
        /// <summary>
        /// Null means no override, and titles then follow the rider type.
        /// </summary>
        private bool? forcedTitlesVisible;

        public MapRiderController MainRiderController { get; private set; }

        public void Init(Transform georeferenceTransform, Transform mapCameraTransform, float cameraElevation)
        {
            georeference = georeferenceTransform.GetComponent<CesiumGeoreference>();
            cameraTransform = mapCameraTransform;
            defaultCameraElevation = cameraElevation;
        }

        public void Configure(RideScreenVariant variant, IReadOnlyList<RouteGeometryPointData> routeGeometry)
        {
            geometry = routeGeometry;
        }

        public void InitTraining(RouteTraining routeTraining, IReadOnlyList<FriendData> friends, string leaderFirebaseUidToSet)
        {
            training = routeTraining;
            // A null friends list gives an empty set.
            friendUids = new HashSet<string>(friends?.Select(f => f.FirebaseUid) ?? Enumerable.Empty<string>());
            leaderFirebaseUid = leaderFirebaseUidToSet;
        }

        public void CreateMainRider(IRouteRider rider)
        {
            // Reuses a controller that SetMainRiderPosition may already have made, so a position
            // set earlier stays until Place overwrites it.
            MainRiderController ??= new MapRiderController(defaultCameraElevation) { Type = MapRiderType.MainRider };
            MainRiderController.Rider = rider;
            // Registering the main rider here makes UpdateRiders treat it as known. If its id
            // leaves the training, it is dropped from the dictionary while MainRiderController
            // still holds it.
            riders[rider.Id] = MainRiderController;
            UpdateMainRiderPosition();
        }

        public void SetMainRiderPosition(double longitude, double latitude, double altitude)
        {
            // May run before CreateMainRider. The controller then has no rider, and
            // UpdateMainRiderPosition skips it.
            MainRiderController ??= new MapRiderController(defaultCameraElevation) { Type = MapRiderType.MainRider };
            MainRiderController.RiderPosition = ToUnity(longitude, latitude, altitude);
        }

        public void UpdateMainRiderPosition()
        {
            if (MainRiderController?.Rider != null)
            {
                Place(MainRiderController);
            }
        }

        public void ForceUpdateRiderTitles(bool? forceRiderLabelsEnabledValue = null)
        {
            forcedTitlesVisible = forceRiderLabelsEnabledValue;
            foreach (var rider in riders.Values)
            {
                // Without an override, only other riders hide their titles; the main rider and
                // friend riders show theirs.
                rider.TitleVisible = forcedTitlesVisible ?? rider.Type != MapRiderType.OtherRider;
            }
        }

        /// <summary>
        /// Adds markers for riders that joined, drops those that left and, when asked, moves every
        /// marker to its rider's place.
        /// </summary>
        public void UpdateRiders(bool updatePositions)
        {
            if (training == null)
            {
                return;
            }

            // ToDictionary throws if two riders share an id.
            var current = training.AllRiders.ToDictionary(r => r.Id);
            // The ids are copied with ToList first, because a dictionary can't be changed while it
            // is being enumerated.
            foreach (var id in riders.Keys.Where(id => !current.ContainsKey(id)).ToList())
            {
                riders.Remove(id);
            }
            // Riders already tracked keep their type, so a later InitTraining with new friends
            // affects only riders added after it.
            foreach (var rider in current.Values.Where(r => !riders.ContainsKey(r.Id)))
            {
                // A rider without a FirebaseUid is always an other rider, and the leader counts as
                // a friend even when missing from the friends list.
                var type = rider.FirebaseUid != null && (friendUids.Contains(rider.FirebaseUid) || rider.FirebaseUid == leaderFirebaseUid)
                    ? MapRiderType.FriendRider
                    : MapRiderType.OtherRider;
                riders[rider.Id] = new MapRiderController(defaultCameraElevation)
                {
                    Rider = rider, Type = type, TitleVisible = forcedTitlesVisible ?? type != MapRiderType.OtherRider
                };
            }

            if (updatePositions)
            {
                foreach (var rider in riders.Values)
                {
                    Place(rider);
                }
            }
        }

        private void Place(MapRiderController controller)
        {
            // Without geometry the previous position is left as it was.
            if (geometry == null || geometry.Count == 0)
            {
                return;
            }

            var distance = controller.Rider.LapDistance;
            // Starts at index 1 and moves to the first point at or past the distance, stopping at
            // the last point. With point distances 0, 100 and 250 and a rider at 180, the index
            // ends at 2, between 100 and 250.
            var index = 1;
            while (index < geometry.Count - 1 && geometry[index].Distance < distance)
            {
                index++;
            }
            var a = geometry[Math.Max(0, index - 1)];
            var b = geometry[index];
            // t is clamped to 0–1, so a rider outside the route stays at the nearer end point.
            // Equal distances give 0 instead of a division by zero. In the example, t = 80 / 150 ≈
            // 0.53.
            var t = b.Distance > a.Distance ? Math.Clamp((distance - a.Distance) / (b.Distance - a.Distance), 0, 1) : 0;
            controller.RiderDistance = distance;
            // Longitude, latitude and altitude are each interpolated linearly between the two
            // points.
            controller.RiderPosition = ToUnity(a.Longitude + (b.Longitude - a.Longitude) * t,
                a.Latitude + (b.Latitude - a.Latitude) * t, a.Altitude + (b.Altitude - a.Altitude) * t);
        }

        /// <summary>
        /// Without a georeference every position becomes the origin.
        /// </summary>
        private Vector3 ToUnity(double longitude, double latitude, double altitude) =>
            georeference != null ? georeference.TransformLonLatHeightToUnity(longitude, latitude, altitude) : Vector3.zero;
    }
}
