/*
 * Reports list-view selections as interaction events. Awake subscribes to the UIListView on the
 * same GameObject. Each selection rewrites the shared collector's interaction id with the section
 * and row, takes the button name from a caller-supplied callback, and sends the event. The
 * callback must be set through an Init overload that takes it before the plain Init overloads can
 * be used, and OnDestroy removes the subscription.
 */
using PeldaRia.UI.Analytics.Basic;
using System;
using NLog;
using Sydenor.UI.Common.Views;
using Sydenor.UI.Sys.RemoteAnalytics.Model;
using PeldaRia.Logging;
using PeldaRia.Utils.Threading;
using UnityEngine.Events;

namespace Sydenor.UI.Sys.RemoteAnalytics
{

    public class AnalyticsInteractionComponentList : AnalyticsInteractionComponentBase
    {
        private static readonly ILogger Log = SydenorLogger.GetLogger();

        private global::PeldaRia.UI.ListView.UIListView listView;
        private Func<int, int, string> getSelectedItemContentIdFnc;
        /// <summary>
        /// Interaction id given to Init, kept so each selection builds its id from this base rather
        /// than from the previous selection's id.
        /// </summary>
        private string commonInteractionId = null;

        public InteractionAnalyticsEventDataCollector Init(string interactionId, string uiId,
            Func<int, int, string> getSelectedContentIdFnc)
        {
            getSelectedItemContentIdFnc = getSelectedContentIdFnc ??
                                          throw new ArgumentNullException(nameof(getSelectedContentIdFnc));
            commonInteractionId = interactionId;
            return base.Init(interactionId, uiId);
        }

        /// <summary>
        /// The inherited Init(AnalyticsComponentButtonId) also lands here through the virtual call,
        /// so that path throws too until a callback overload has run once.
        /// </summary>
        public override InteractionAnalyticsEventDataCollector Init(string interactionId, string uiId)
        {
            if (getSelectedItemContentIdFnc == null)
                throw new ArgumentException(
                    $"Fnc: {nameof(getSelectedItemContentIdFnc)} is null. Please use: {nameof(AnalyticsInteractionComponentList)}.{nameof(Init)}({nameof(interactionId)}, {nameof(uiId)}, getSelectedContentIdFnc) method");
            return base.Init(interactionId, uiId);
        }

        public InteractionAnalyticsEventDataCollector Init(AnalyticsComponentButtonId analyticsId,
            Func<int, int, string> getSelectedContentIdFnc)
        {
            if (analyticsId == null)
                throw new ArgumentNullException(nameof(analyticsId));
            return Init(analyticsId.InteractionId, analyticsId.UiId, getSelectedContentIdFnc);
        }

        protected override void Awake()
        {
            base.Awake();
            listView = GetComponent<global::PeldaRia.UI.ListView.UIListView>();
            if (listView == null)
                throw new NullReferenceException(
                    $"ListView not found {gameObject.name} {typeof(AnalyticsInteractionComponentList)}");

            listView.OnItemSelected.AddListener(ItemSelected);
        }

        private void ItemSelected(int section, int row)
        {
            // Synchronous failures are caught and logged as a warning instead of breaking the
            // list's event, including a selection made before Init has created the collector.
            try
            {
                // Section 1, row 4 with an interaction id of "menu" gives "menu[1,4]".
                InteractionEventDataCollector.WithInteractionId($"{commonInteractionId}[{section},{row}]");
                // The selected item's content id goes as the button name, which Init always sends.
                InteractionEventDataCollector.WithButtonName(getSelectedItemContentIdFnc(section, row));
                InteractionEventDataCollector.SendAsync().AsyncCall();
            }
            catch (Exception e)
            {
                Log.Warn(e, "Cannot creates and sends interaction analytics event, cause: {Message}", e.Message);
            }
        }

        private void OnDestroy()
        {
            // Awake throws before subscribing when the list view is missing, so in that case there
            // is nothing to remove.
            if (listView == null)
                return;
            listView.OnItemSelected.RemoveListener(ItemSelected);
        }
    }
}
