using NLog;
using PeldaRia.Logging;
using UnityEngine.EventSystems;

namespace PeldaRia.UI.Controller
{
    /// <summary>
    /// A UIBehaviour with a logger named after its class, and Update and LateUpdate as virtual methods
    /// beside UIBehaviour's own.
    /// </summary>
    public class UIBehaviourWithLog : UIBehaviour
    {
        private ILogger logger;

        protected ILogger log => logger ??= SydenorLogger.GetLogger(GetType());

        protected virtual void Update()
        {
        }

        protected virtual void LateUpdate()
        {
        }
    }
}
