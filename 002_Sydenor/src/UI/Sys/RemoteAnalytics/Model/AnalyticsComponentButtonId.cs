/*
 * Immutable pair of interaction id and UI id that the Init overloads unpack; Init, not this type,
 * rejects empty values.
 */
using Sydenor.UI.Common.Views;
using UnityEngine;


namespace Sydenor.UI.Sys.RemoteAnalytics.Model
{
    public class AnalyticsComponentButtonId
    {
        public string InteractionId { get; }
        public string UiId { get; }

        public AnalyticsComponentButtonId(string interactionId, string uiId)
        {
            InteractionId = interactionId;
            UiId = uiId;
        }
    }
}
