/*
 * Base for analytics components. It resolves IUiAnalyticsManager from the Caliburn.Micro IoC
 * container once and gives subclasses a new display or interaction event collector on each
 * request.
 */
using PeldaRia.UI.Analytics.Basic;
using System;
using Caliburn.Micro;
using UnityEngine;

namespace Sydenor.UI.Sys.RemoteAnalytics {
    public abstract class AnalyticsComponentBase : MonoBehaviour {
        private bool initialized;
        private IUiAnalyticsManager uiAnalyticsManager;
        
        protected virtual void Awake() {
            if (!initialized) {
                Initialize();   
            }
        }

        /// <summary>
        /// Public and guarded by the flag so it can run before Awake and still resolve the manager
        /// only once; if the container returns null it throws and initialized stays false.
        /// </summary>
        public void Initialize() {
            if (initialized) {
                return;
            }

            uiAnalyticsManager = IoC.Get<IUiAnalyticsManager>();

            if (uiAnalyticsManager == null)
                throw new NullReferenceException("Init param: uiAnalyticsManager is null");

            initialized = true;
        }

        /// <summary>
        /// Each call creates a new collector, and Initialize must already have set
        /// uiAnalyticsManager.
        /// </summary>
        protected ScreenViewAnalyticsEventDataCollector GetElementDisplayAnalyticCollector() {
            return uiAnalyticsManager.CreateViewDataCollector();
        }

        protected InteractionAnalyticsEventDataCollector GetInteractionAnalyticCollector() {
            return uiAnalyticsManager.CreateInteractionDataCollector();
        }
    }
}
