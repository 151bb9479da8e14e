/*
 * Publishes the most recently awakened instance as a static singleton, so other code can re-render
 * its serialized reflection probe on demand through Bake.
 */
using UnityEngine;

namespace Sydenor.UI.Utils
{
    public class ReflectionProbeUpdater : MonoBehaviour
    {
        public static ReflectionProbeUpdater Instance;
        
        [SerializeField]
        private ReflectionProbe _reflectionProbe;

        private void Awake()
        {
            Instance = this;
        }

        public void Bake()
        {
            _reflectionProbe.RenderProbe();
        }
    }
}
