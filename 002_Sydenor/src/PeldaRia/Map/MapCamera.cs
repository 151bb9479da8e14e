/*
 * Drives a camera that looks at a point on a MapControl's trajectory. Create builds a GameObject
 * holding a Camera and this component, and Initialize links the map and sets defaults. After that,
 * every Update places and tilts the camera from Angle, Height and Distance; nothing moves before
 * Initialize has run.
 */
using PeldaRia.AR;
using PeldaRia.Trajectories;
using UnityEngine;

namespace PeldaRia.Map
{
    /// <summary>
    /// MapCamera controls camera on Map
    /// </summary>
    public class MapCamera : MonoBehaviour
    {
        public Camera UnityCamera { get; private set; }
        public bool Initialized { get; private set; }
        public MapControl Map { get; private set; }

        public float Angle;
        public float Height;
        public float Distance;
        
        
        public static MapCamera Create()
        {
            var cameraObject = new GameObject("MapCamera");
            cameraObject.AddComponent<Camera>();
            return cameraObject.AddComponent<MapCamera>();
        }

        public virtual void Initialize(MapControl map)
        {
            Map = map;
            UnityCamera = GetComponent<Camera>();
            UnityCamera.clearFlags = CameraClearFlags.SolidColor;
            // Renders every layer except those in the AR camera's culling mask.
            UnityCamera.cullingMask = ~ARCamera.CullingMask;
            Angle = 90;
            Height = 200;
            Distance = 0;
            Initialized = true;
        }

        private void Start()
        {
        }

        private void Update()
        {
            if (!Initialized)
            {
                return;
            }
            
            UpdateCamera();
        }

        protected virtual void UpdateCamera()
        {
            var position = Map.GetWorldPosition(Distance);
            var cameraPos = position;
            
            // Compute camera height
            var y = Map.GetMapYForPoint(cameraPos);
            // GetMapYForPoint returns float.MinValue when its ray misses, and then the
            // elevation-based y is used instead.
            if (y != float.MinValue)
            {
                cameraPos.y = y + Height;
            }
            else
            {
                cameraPos.y = position.y + Height;        
            }
            
            // Compute camera bearing
            var bearing = (float)Map.Trajectory.GetBearingSmooth(Distance);
            // Horizontal axis perpendicular to the smoothed heading, about which the camera is
            // tilted.
            var axis = Vector3.Cross(Quaternion.Euler(0, bearing, 0) * Vector3.forward, Vector3.up);
            
            // Move camera aiming at the map marked by Distance
            // Position is set first at the height chosen above, so RotateAround tilts it around
            // the target.
            UnityCamera.transform.position = cameraPos;
            UnityCamera.transform.rotation = Quaternion.Euler(90, bearing, 0);
            // Euler(90, bearing, 0) looks straight down with the heading at the top of the view;
            // RotateAround then tilts the camera by 90 - Angle degrees, so Angle 90 keeps the top
            // view and Angle 60 tilts it by 30.
            UnityCamera.transform.RotateAround(position, axis, 90 - Angle);
        }
    }
}
