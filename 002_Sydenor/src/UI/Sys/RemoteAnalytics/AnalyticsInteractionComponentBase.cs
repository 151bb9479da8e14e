/*
 * Sets up the interaction-event collector for an analytics component. The parameterless Init
 * creates the collector once and then reuses it. Every Init path turns button-name sending back
 * on. The overloads that take ids check them, stamp the UI id and interaction id, and return the
 * collector for further chaining.
 */
using PeldaRia.UI.Analytics.Basic;
using System;
using Sydenor.UI.Common.Views;
using Sydenor.UI.Sys.RemoteAnalytics.Model;
using UnityEngine;

namespace Sydenor.UI.Sys.RemoteAnalytics
{
    public abstract class AnalyticsInteractionComponentBase : AnalyticsComponentBase
    {
        // ReSharper disable once InconsistentNaming
        protected InteractionAnalyticsEventDataCollector InteractionEventDataCollector { get; private set; } = default;

        public void Init()
        {
            if (InteractionEventDataCollector == null)
                InteractionEventDataCollector = GetInteractionAnalyticCollector();
            InteractionEventDataCollector.WithAlwaysIncludeButtonName(true);
        }

        /// <summary>
        /// Virtual, so the AnalyticsComponentButtonId overload also runs any subclass override; an
        /// empty id throws ArgumentNullException, the same as a null one.
        /// </summary>
        public virtual InteractionAnalyticsEventDataCollector Init(string interactionId, string uiId)
        {
            if (string.IsNullOrEmpty(interactionId))
                throw new ArgumentNullException(nameof(interactionId));
            if (string.IsNullOrEmpty(uiId))
                throw new ArgumentNullException(nameof(uiId));
            Init();
            InteractionEventDataCollector.WithUid(uiId).WithInteractionId(interactionId);
            return InteractionEventDataCollector;
        }

        public InteractionAnalyticsEventDataCollector Init(AnalyticsComponentButtonId analyticsId)
        {
            if (analyticsId == null)
                throw new ArgumentNullException(nameof(analyticsId));
            return Init(analyticsId.InteractionId, analyticsId.UiId);
        }
    }
}
