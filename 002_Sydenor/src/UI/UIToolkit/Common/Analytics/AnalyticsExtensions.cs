/*
 * Extension methods that let UI code report analytics in one call. Each one resolves
 * IUiAnalyticsManager from the IoC container at call time and forwards the id, button, toggle or
 * element along with the optional name. The returned task is handed to AsyncCall instead of being
 * awaited, so callers return at once.
 */
using Sydenor.UI.Sys.RemoteAnalytics;
using Caliburn.Micro;
using PeldaRia.Utils.Threading;
using UnityEngine.UIElements;

namespace Sydenor.UI.UIToolkit.Common.Analytics {
  public static class AnalyticsExtensions {
    public static void Fire(this string uiId, string interactionId) {
      IoC.Get<IUiAnalyticsManager>()
        .Fire(uiId, interactionId)
        .AsyncCall();
    }

    public static void FireAnalytics(this Button button, string analyticsName = null) {
      IoC.Get<IUiAnalyticsManager>()
        .FireAnalytics(button, analyticsName)
        .AsyncCall();
    }

    public static void FireAnalytics(this Toggle toggle, bool newValue, string analyticsName = null) {
      IoC.Get<IUiAnalyticsManager>()
        .FireAnalytics(toggle, newValue, analyticsName)
        .AsyncCall();
    }

    public static void FireAnalytics(this VisualElement ve, string analyticsName = null) {
      IoC.Get<IUiAnalyticsManager>()
        .FireAnalytics(ve, analyticsName)
        .AsyncCall();
    }
  }
}
