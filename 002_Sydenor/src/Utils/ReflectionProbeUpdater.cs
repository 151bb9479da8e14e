/*
 * Lets other code re-render one serialized reflection probe on demand through a static handle.
 */
using UnityEngine;

namespace Sydenor.Utils
{
    public class ReflectionProbeUpdater : MonoBehaviour
    {
        public static ReflectionProbeUpdater Instance;
        [SerializeField]
        private ReflectionProbe _reflectionProbe;

        private void Awake()
        {
            // Whichever component wakes last overwrites this handle.
            Instance = this;
        }

        public void Bake()
        {
            _reflectionProbe.RenderProbe();
        }
    }
}
