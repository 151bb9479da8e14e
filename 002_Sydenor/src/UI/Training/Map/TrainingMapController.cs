/*
 * Hosts a route training's map view on a Cesium globe, made of a georeference, an ellipsoid
 * tileset with a raster overlay, a map camera, a route line renderer and a riders manager. Awake
 * builds these, then Initialize supplies the route geometry and starts an unawaited configuration.
 * That configuration waits for the tileset to finish loading, converts route points to Unity
 * positions and places camera and riders. IsPrepared turns true after the conversion, and only
 * then does Update move the camera with the main rider and refresh the proximity line, rider
 * markers and line thickness. Tileset load failures go to the callback given to Initialize, and
 * low-memory warnings drop the tileset to its low-end configuration.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Caliburn.Micro;
using CesiumForUnity;
using NLog;
using Sydenor.Backend.Route.Model;
using Sydenor.Backend.Training;
using Sydenor.Backend.Training.Customization;
using Sydenor.Backend.User;
using Sydenor.Backend.User.Settings;
using Sydenor.Backend.Friend.Model;
using PeldaRia.Logging;
using Sydenor.UI.Common;
using PeldaRia.UI.Controller;
using PeldaRia.Utils;
using UnityEngine;
using Platform = PeldaRia.UI.Util.Platform;

namespace Sydenor.UI.Training.Map
{
    public class TrainingMapController : ViewController, IHandle<UserSettingsRemoteChangedMessage>
    {
        private static readonly ILogger Log = SydenorLogger.GetLogger();
  
        /// <summary>
        /// Passed to the route point conversion as its height offset.
        /// </summary>
        [SerializeField] private double routeHeightOffset = 1;
        /// <summary>
        /// Ion asset used for the raster overlay added to the terrain.
        /// </summary>
        [SerializeField] private int cesiumIonAssetID = 3830182;
        
        public bool IsPrepared { get; private set; }

        /// <summary>
        /// Starts true, is refreshed from remote user settings in Awake and on each settings change
        /// message, and is read every frame when the camera is positioned.
        /// </summary>
        private bool keepCameraNorthUp = true;

        private IReadOnlyList<RouteGeometryPointData> originalRouteGeometry;
        /// <summary>
        /// List returned by CopyGeometry; SetRoutePoints zeroes its altitudes and converts it,
        /// while originalRouteGeometry keeps the reference passed to Initialize.
        /// </summary>
        private IReadOnlyList<RouteGeometryPointData> snappedToTerrainRouteGeometry;
        private List<Vector3> routePointsInUnitySpace;
        private CesiumSubScene routeRendererSubScene;
        private RouteTrainingLineRenderer routeLineRenderer;
        private CesiumGeoreference cesiumGeoreference;
        private Cesium3DTileset tileset;
        private MapCameraController mapCameraController;
        /// <summary>
        /// Seconds accumulated since the proximity line was last refreshed.
        /// </summary>
        private float proximityLineUpdateTimer;
        private const float ProximityLineUpdateInterval = 2.0f;
        private MapRidersManager ridersManager;
        private System.Action onMapLoadFailure;

        protected override void Awake()
        {
            base.Awake();

            InitMapComponents();

            var userSettingsManager = IoC.Get<IUserSettingsManager>();
            // A missing settings manager leaves north-up on.
            keepCameraNorthUp = userSettingsManager?.GetRemoteSettings().MapViewKeepNorthUp ?? true;
            // Paired with the unsubscribe in OnDestroy.
            LowMemoryWarning.lowMemory += OnLowMemoryWarning;
        }

        /// <summary>
        /// Must follow Awake, since configuration uses the georeference, camera and riders manager
        /// built there. The geometry needs at least two points: the first sets the origin, and the
        /// first two are used for the initial camera rotation.
        /// </summary>
        public void Initialize(IReadOnlyList<RouteGeometryPointData> routeGeometry, System.Action onMapLoadFailure, RideScreenVariant rideScreenVariant)
        {
            originalRouteGeometry = routeGeometry;
            this.onMapLoadFailure = onMapLoadFailure;
            snappedToTerrainRouteGeometry = CesiumMapUtils.CopyGeometry(routeGeometry);
            _ = ConfigureMap(rideScreenVariant);
        }

        /// <summary>
        /// Does nothing when the riders manager is missing. Otherwise it sets up the training's
        /// riders first and then the main rider.
        /// </summary>
        public void InitTraining(RouteTraining training, IReadOnlyList<FriendData> friends, string leaderFirebaseUidToSet = null)
        {
            if (ridersManager == null)
            {
                return;
            }
            
            ridersManager.InitTraining(training, friends, leaderFirebaseUidToSet);
            ridersManager.CreateMainRider(training.MainRider);
        }

        public void ForceUpdateRiderTitles(bool? forceRiderLabelsEnabledValue = null)
        {
            if (ridersManager == null)
            {
                return;
            }
            
            ridersManager.ForceUpdateRiderTitles(forceRiderLabelsEnabledValue);
        }

        /// <summary>
        /// Relies on the camera controller created in Awake.
        /// </summary>
        public void ZoomMap(bool zoomIn)
        {
            mapCameraController.ZoomCamera(zoomIn);
        }
        
        /// <summary>
        /// Only the north-up flag is taken from a settings change, and a message without data is
        /// ignored.
        /// </summary>
        void IHandle<UserSettingsRemoteChangedMessage>.Handle(UserSettingsRemoteChangedMessage message)
        {
            var data = message?.Data;
            if (data == null)
            {
                return;
            }

            keepCameraNorthUp = data.MapViewKeepNorthUp;
        }
        
        /// <summary>
        /// Order matters: the camera and route renderer hang off the georeference created first,
        /// and the riders manager needs the camera's transform and default elevation.
        /// </summary>
        private void InitMapComponents()
        {
            InitCesiumTerrain();
            InitMapCamera();
            InitRouteRenderer();
            InitRidersManager();
        }

        private void InitCesiumTerrain()
        {
            cesiumGeoreference = gameObject.AddComponent<CesiumGeoreference>();
            var cesiumTerrain = new GameObject("Cesium Terrain");
            cesiumTerrain.transform.parent = cesiumGeoreference.transform;
            tileset = cesiumTerrain.AddComponent<Cesium3DTileset>();

            // No physics meshes are built, and terrain comes from the ellipsoid source.
            tileset.createPhysicsMeshes = false;
            tileset.ionAssetID = 1;
            tileset.tilesetSource = CesiumDataSource.FromEllipsoid;
            
            // Mobile and TV platforms get the Medium tileset configuration; desktop and any other
            // platform get Default.
            if (Platform.IsDesktop)
            {
                MapTileSetConfigurations.SetTilesetConfiguration(tileset, MapTileSetConfigurations.Default);
            }
            else if (Platform.IsAndroid || Platform.IsIos || Platform.IsTvOs)
            {
                MapTileSetConfigurations.SetTilesetConfiguration(tileset, MapTileSetConfigurations.Medium);
            }
            else
            {
                MapTileSetConfigurations.SetTilesetConfiguration(tileset, MapTileSetConfigurations.Default);
            }

            var cesiumIonOverlay = cesiumTerrain.AddComponent<CesiumIonRasterOverlay>();
            cesiumIonOverlay.ionAssetID = cesiumIonAssetID;
            
            // This is a static event, so it is detached in OnDestroy; until then the handler keeps
            // this controller reachable.
            Cesium3DTileset.OnCesium3DTilesetLoadFailure += HandleTilesetLoadFailure;

            // Load the prefab asset
            GameObject mapLight = Resources.Load<GameObject>("MapView/MapLight");
            Instantiate(mapLight, cesiumGeoreference.transform);
            
            DisableDefaultCreditSystem();
        }

        private void InitMapCamera()
        {
            var cameraGameObject = new GameObject("MapCamera");
            mapCameraController = cameraGameObject.AddComponent<MapCameraController>();
            mapCameraController.Init(cesiumGeoreference);
        }

        private void InitRouteRenderer()
        {
            var lineRendererSubScene = new GameObject("LineRendererSubScene");
            lineRendererSubScene.transform.parent = cesiumGeoreference.transform;
            routeRendererSubScene = lineRendererSubScene.AddComponent<CesiumSubScene>();
            routeRendererSubScene.activationRadius = 100000d;

            var lineRendererGameObject = new GameObject("LineRenderer");
            lineRendererGameObject.transform.parent = lineRendererSubScene.transform;
            routeLineRenderer = lineRendererGameObject.AddComponent<RouteTrainingLineRenderer>();
        }

        private void InitRidersManager()
        {
            ridersManager = gameObject.AddComponent<MapRidersManager>();
            // The riders manager is parented under the georeference and given the camera transform
            // and default elevation from the camera controller.
            ridersManager.Init(cesiumGeoreference.transform, mapCameraController.CameraTransform,
                mapCameraController.DefaultCameraElevation);
        }

        private async Task ConfigureMap(RideScreenVariant rideScreenVariant)
        {
            // The first route point becomes the origin of the georeference and, at the end, of the
            // route sub-scene, so Unity positions are measured from the route start.
            var startLatitude = snappedToTerrainRouteGeometry[0].Latitude;
            var startLongitude = snappedToTerrainRouteGeometry[0].Longitude;
            var startAltitude = snappedToTerrainRouteGeometry[0].Altitude;
            cesiumGeoreference.SetOriginLongitudeLatitudeHeight(startLongitude, startLatitude, startAltitude);
            mapCameraController.SetCameraPosition(startLongitude, startLatitude, startAltitude);

            // Everything after this waits until the tileset has loaded and the route points are in
            // Unity space.
            await SetRoutePoints();

            mapCameraController.SetRoutePoints(routePointsInUnitySpace, snappedToTerrainRouteGeometry);
            // The first two converted points go to the initial camera rotation together with the
            // north-up flag.
            mapCameraController.SetCameraRotation(routePointsInUnitySpace[0], routePointsInUnitySpace[1], keepCameraNorthUp);
            ridersManager.Configure(rideScreenVariant, snappedToTerrainRouteGeometry);
            ridersManager.SetMainRiderPosition(startLongitude, startLatitude, startAltitude);
            // The first rider update passes false, whereas the per-frame calls in Update pass
            // true.
            ridersManager.UpdateRiders(false);

            routeRendererSubScene.SetOriginLongitudeLatitudeHeight(startLongitude, startLatitude, startAltitude);
        }

        private async Task SetRoutePoints()
        {
            // Polls once per frame via Task.Yield until load progress reaches 100; until then
            // IsPrepared stays false and Update does nothing.
            while (tileset.ComputeLoadProgress() < 100)
            {
                await Task.Yield();
            }

            // Altitudes in the working copy are zeroed before conversion, and the line renderer
            // receives both the original geometry and the converted points.
            CesiumMapUtils.ResetAltitudeToZero(snappedToTerrainRouteGeometry);
            routePointsInUnitySpace = CesiumMapUtils.ConvertRoutePointsToUnityPositions(snappedToTerrainRouteGeometry, cesiumGeoreference, routeHeightOffset);
            routeLineRenderer.UpdatePoints(originalRouteGeometry, routePointsInUnitySpace);
            
            // Opens the gate in Update once converted route points exist.
            IsPrepared = true;
        }

        /// <summary>
        /// Skips all work until the route is prepared and a main rider controller exists.
        /// </summary>
        private void Update()
        {
            if (!IsPrepared)
            {
                return;
            }

            if (ridersManager == null)
            {
                return;
            }
            
            ridersManager.UpdateMainRiderPosition();

            if (ridersManager.MainRiderController == null)
            {
                return;
            }

            mapCameraController.UpdateCameraPosition(ridersManager.MainRiderController.RiderPosition, 
                ridersManager.MainRiderController.RiderDistance,
                ridersManager.MainRiderController.RiderAltitudeOffset,
                keepCameraNorthUp); 
            
            // The proximity line refreshes at most once per 2 seconds of frame time, roughly every
            // 120 frames at 60 fps.
            proximityLineUpdateTimer += Time.deltaTime;
            if (proximityLineUpdateTimer >= ProximityLineUpdateInterval)
            {
                proximityLineUpdateTimer = 0;
                routeLineRenderer.UpdateProximityLine(ridersManager.MainRiderController.RiderDistance);
            }

            ridersManager.UpdateRiders(true);
            // Line thickness follows the main rider's distance ratio to the camera every frame.
            var distRatioToCamera = ridersManager.MainRiderController.GetDistanceRatioToCamera(mapCameraController.CameraTransform.position, ridersManager.MainRiderController.RiderPosition);
            routeLineRenderer.UpdateLineThickness(distRatioToCamera);
        }
        
        /// <summary>
        /// Detaches from the static load-failure and low-memory events and drops the failure
        /// callback, so neither can reach this controller after destruction.
        /// </summary>
        protected override void OnDestroy()
        {
            base.OnDestroy();
            Cesium3DTileset.OnCesium3DTilesetLoadFailure -= HandleTilesetLoadFailure;
            onMapLoadFailure = null;
            LowMemoryWarning.lowMemory -= OnLowMemoryWarning;
        }

        private void HandleTilesetLoadFailure(Cesium3DTilesetLoadFailureDetails details)
        {
            onMapLoadFailure?.Invoke();
        }

        private void DisableDefaultCreditSystem()
        {
            // Hides Cesium's default credit display when one exists.
            CesiumCreditSystem defaultCreditSystem = CesiumCreditSystem.GetDefaultCreditSystem();
            if (defaultCreditSystem != null)
            {
                defaultCreditSystem.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Drops the tileset to the LowEnd configuration; this controller does not switch it back.
        /// </summary>
        private void OnLowMemoryWarning()
        {
            if (tileset != null)
            {
                MapTileSetConfigurations.SetTilesetConfiguration(tileset, MapTileSetConfigurations.LowEnd);
            }
        }
    }
}
