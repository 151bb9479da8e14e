using NLog;
using PeldaRia.Logging;
using UnityEngine;

namespace PeldaRia.UI.Controller
{
    /// <summary>
    /// A MonoBehaviour with a logger named after its class, and the Unity messages as virtual methods
    /// so subclasses extend them with base calls.
    /// </summary>
    public class MonoBehaviourWithLog : MonoBehaviour
    {
        private ILogger logger;

        protected ILogger log => logger ??= SydenorLogger.GetLogger(GetType());

        /// <summary>
        /// True once Unity destroyed the object (or it was never attached).
        /// </summary>
        public bool IsDestroyed => this == null || gameObject == null;

        protected virtual void Awake()
        {
        }

        protected virtual void Start()
        {
        }

        protected virtual void OnEnable()
        {
        }

        protected virtual void OnDisable()
        {
        }

        protected virtual void Update()
        {
        }

        protected virtual void LateUpdate()
        {
        }

        protected virtual void OnDestroy()
        {
        }
    }
}
