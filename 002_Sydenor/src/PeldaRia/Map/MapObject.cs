using PeldaRia.GeoMaths;
using PeldaRia.UI.Controller;
using UnityEngine;

namespace PeldaRia.Map
{
    /// <summary>
    /// MapObject serves as a base class for objects put on the Map. These kinds of objects are updated automatically.
    /// </summary>
    public class MapObject : MonoBehaviourWithLog
    {
        private MapControl map;

        public float Distance { get; set; }

        /// <summary>
        /// The map is fetched from the IoC container, so a MapControl must be registered before
        /// this Awake runs.
        /// </summary>
        protected virtual void Awake()
        {
            map = Caliburn.Micro.IoC.Get<MapControl>();
        }

        protected virtual void Update()
        {
            // Placed at Distance along the route on the terrain surface where the raycast hits,
            // then lifted one unit.
            var pos = map.GetWorldPosition(Distance);
            
            var y = map.GetMapYForPoint(pos);
            if (y != float.MinValue)
            {
                pos.y = y;
            }

            pos += Vector3.up * 1;
            
            transform.position = pos;
        }
    }
}
