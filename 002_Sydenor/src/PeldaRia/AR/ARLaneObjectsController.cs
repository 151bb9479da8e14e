// Stand-in for the AR overlay renderer (3D riders and objects drawn over the route video; a
// renderer, not rebuilt): it keeps the route, cameras, panoramas and lane settings its subclass and
// callers use, places nothing on screen, and answers lane questions with plain road rules.
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using PeldaRia.UI.Controller;
using PeldaRia.Video;
using Sydenor.UI.Training;
using UnityEngine;

namespace PeldaRia.AR
{
    public abstract class ARLaneObjectsController : MonoBehaviourWithLog
    {
        protected class StaticObject
        {
            public ARObjectData Data { get; }
            public string CustomModelFilePath { get; }
            public float Frame { get; }

            public StaticObject(ARObjectData data, string customModelFilePath, float frame)
            {
                Data = data;
                CustomModelFilePath = customModelFilePath;
                Frame = frame;
            }
        }

        /// <summary> Metres between two lanes. </summary>
        public const float LaneWidth = 1f;
        /// <summary> Where models wait while they are not placed. </summary>
        public static readonly Vector3 DefaultObjectPosition = new Vector3(0, -1000, 0);

        [SerializeField] protected GameObject BikerMalePrefab;
        [SerializeField] protected GameObject BikerFemalePrefab;
        [SerializeField] protected GameObject BikerBasicShadow;
        [SerializeField] protected GameObject BikerAmbientShadow;

        protected readonly List<StaticObject> staticObjects = new List<StaticObject>();
        protected readonly Dictionary<int, ARLaneObject> riderObjects = new Dictionary<int, ARLaneObject>();
        /// <summary> Every object placed along the route, riders' models included. </summary>
        protected readonly List<ARObject> arObjects = new List<ARObject>();
        protected IVideoPlayer videoPlayer;
        protected IVideoSync videoSync;
        protected double lapLength;

        /// <summary> The riders' models by rider id. </summary>
        public IReadOnlyDictionary<int, ARLaneObject> RiderObjects => riderObjects;
        public ARRoute Route { get; private set; }
        public Camera UnityCamera { get; set; }
        public Camera PanoramaCamera { get; private set; }
        public ARPanorama SelectedPanorama { get; private set; }
        /// <summary> A panorama was shown during this ride. </summary>
        public bool PassedPanorama { get; private set; }
        public VideoControlMode VideoControlMode { get; private set; } = VideoControlMode.Front;
        /// <summary> The route video is a 360 one with a rear view. </summary>
        public bool AR360Version => videoPlayer != null && videoPlayer.Omnimode;
        public bool IsMultilap => lapLength > 0;
        public bool AllowStartOrder { get; set; }
        public bool NearViewMode { get; set; }
        public int FollowedRiderId { get; set; } = -1;
        /// <summary> Metres behind which a rider moves over to overtake. </summary>
        public float OvertakingThreshold { get; set; } = 2;
        public float ModelRouteDistanceOffset { get; set; }
        public float FrameIndexDistanceCorrection { get; set; }
        /// <summary> Lap distance of the video camera in metres. </summary>
        public float CameraDistance { get; private set; }
        /// <summary> Ready once the route is set; the stand-in loads no models to wait for. </summary>
        public bool IsPrepared => Route != null;
        /// <summary> Metres from the camera within which riders' labels are shown; beyond the models' range. </summary>
        public float MaximumVisibilityDistance { get; set; } = 300f;

        protected virtual void Awake()
        {
            // The renderer's art is not here: the biker models are ARModelLoader's placeholders and the shadows empty objects.
            if (!BikerMalePrefab) BikerMalePrefab = ARModelLoader.GetBikerMalePrefab();
            if (!BikerFemalePrefab) BikerFemalePrefab = ARModelLoader.GetBikerFemalePrefab();
            if (!BikerBasicShadow) BikerBasicShadow = new GameObject("BikerBasicShadow");
            if (!BikerAmbientShadow) BikerAmbientShadow = new GameObject("BikerAmbientShadow");
            var go = new GameObject("PanoramaCamera");
            go.transform.parent = transform;
            PanoramaCamera = go.AddComponent<Camera>();
            PanoramaCamera.enabled = false;
        }

        protected virtual void Start()
        {
            SetupCamera();
        }

        protected virtual void OnDestroy()
        {
        }

        protected virtual void OnLowMemoryWarning()
        {
        }

        protected abstract void SetupCamera();

        protected virtual void Update()
        {
            if (videoPlayer == null || videoSync == null) return;
            CameraDistance = videoSync.GetDistanceForVideoFrame(videoPlayer.CurrentFrame) + ModelRouteDistanceOffset;
        }

        public void SetArRoute(ARRoute route, IVideoSync sync)
        {
            Route = route;
            videoSync = sync;
        }

        public void SetMultiLap(int lapCount, double lapDistance)
        {
            lapLength = lapCount > 1 ? lapDistance : 0;
        }

        public void SetVideoControlMode(VideoControlMode mode)
        {
            VideoControlMode = mode;
        }

        private float autoCameraModeSwitchTime;

        /// <summary>
        /// Counts the riding time (s) for the 360 view's automatic camera switching; the renderer
        /// that would switch the camera is not part of the program, so the mode stays as set.
        /// </summary>
        public void UpdateAutoCameraModeSwitchCounter(float deltaTime) => autoCameraModeSwitchTime += deltaTime;

        public virtual void ShowPanorama(ARPanorama panorama)
        {
            SelectedPanorama = panorama;
            PassedPanorama = true;
            if (PanoramaCamera != null) PanoramaCamera.enabled = true;
        }

        public virtual void HidePanorama()
        {
            SelectedPanorama = null;
            if (PanoramaCamera != null) PanoramaCamera.enabled = false;
        }

        protected virtual Task<string> GetChunkSegmentFileAsync(string url, CancellationToken ct) => Task.FromResult<string>(null);

        protected virtual bool IsArObjectActive(ARObject arObject) =>
            arObject != null && Mathf.Abs(arObject.Distance - CameraDistance) <= ARObject.MaxDistanceVisibilityModels;

        protected ARObject CreateARObject(string modelPath, float distance, Vector3 position, Vector3 offset, Vector3 rotationOffset, Vector3 scale, float lane)
        {
            var go = new GameObject(modelPath ?? "ARObject") { layer = 9 };
            go.transform.parent = transform;
            go.transform.position = position + offset;
            go.transform.localScale = scale;
            var arObject = go.AddComponent<ARObject>();
            arObject.Route = Route;
            arObject.VideoSync = videoSync;
            arObject.Distance = distance;
            return arObject;
        }

        protected Vector3 GetCameraPosition(float frame) => Route?.GetCameraPosition(frame) ?? Vector3.zero;

        protected float GetRouteLeftOffset(float frame) => Route?.GetLeftSideOffset(frame) ?? 0;

        protected float GetRouteRightOffset(float frame) => Route?.GetRightSideOffset(frame) ?? 0;

        /// <summary> Where the model of a rider stands on the video's route. </summary>
        protected float GetModelRouteDistance(int riderId, float lapDistance) => lapDistance + ModelRouteDistanceOffset;

        /// <summary> A rider with no lane yet starts on the preferred one, or the first. </summary>
        protected float GetLane(float routeDistance, float modelDistance, float preferredLane) => preferredLane >= 0 ? preferredLane : 0;

        protected float GetOvertakingThreshold(float distance) => OvertakingThreshold;

        /// <summary> One lane over for a rider closer than the threshold to the one ahead. </summary>
        protected float GetCollisionParameter(float previousDistance, float distance, float threshold) =>
            Mathf.Abs(previousDistance - distance) < threshold ? 1 : 0;

        protected void UpdateRiderCurvature(ARLaneObject laneObject, float curvature, float deltaTime) => laneObject.Curvature = curvature;

        protected void UpdateLaneChangingDirection(ARLaneObject laneObject, float direction, float deltaTime) => laneObject.LaneChangingDirection = direction;
    }
}
