/*
 * Builds the "ride_next_interaction" analytics event at version "2-0-0". Init writes a default for
 * every parameter, so each event carries the full key set even when a caller sets only some of
 * them. Callers then chain the With methods, each of which writes one key into DataCollector and
 * returns the same instance.
 */
using JetBrains.Annotations;
using Sydenor.Backend.Training.Analytics;
using Sydenor.UI.Sys.RemoteAnalytics;
using PeldaRia.Analytics;
using PeldaRia.Analytics.Common;

namespace Sydenor.UI.Training.Analytics
{
    [UsedImplicitly]
    public class RideNextAnalyticsEventDataCollector : BaseGenericAnalyticsEventDataCollector
    {
        //Overridden to provide default properties
        public override void Init(IAnalyticEventDataCollector eventDataCollector)
        {
            // The base runs first; the defaults below write through DataCollector, which they rely
            // on being ready.
            base.Init(eventDataCollector);
            eventDataCollector.WithVersion("2-0-0");
            WithRouteId(null);
            WithWorkoutId(null);
            // A null type is recorded as "unknown" (see WithType), unlike route, workout and mode,
            // whose defaults stay null.
            WithType(null);
            WithMode(null);
            WithConfirmed(confirmed: false);
        }

        public RideNextAnalyticsEventDataCollector WithAction(RideNextAnalyticsActionType actionType)
        {
            DataCollector.WithParameterValue("action_type", actionType.ToAnalyticValue());
            return this;
        }

        public RideNextAnalyticsEventDataCollector WithType(RideNextType? rideNext)
        {
            // Null falls back to "unknown", so this key never holds null.
            DataCollector.WithParameterValue("ride_next_type", rideNext?.ToAnalyticValue() ?? "unknown");
            return this;
        }

        public RideNextAnalyticsEventDataCollector WithMode(RideNextMode? mode)
        {
            // Unlike WithType, a null mode is passed on as null with no fallback string.
            DataCollector.WithParameterValue("ride_next_mode", mode?.ToAnalyticValue());
            return this;
        }

        /// <summary>
        /// Calling it with no argument records true; Init passes false explicitly to set the
        /// default.
        /// </summary>
        public RideNextAnalyticsEventDataCollector WithConfirmed(bool confirmed = true)
        {
            DataCollector.WithParameterValue("confirmed", confirmed);
            return this;
        }

        public RideNextAnalyticsEventDataCollector WithRouteId(int? routeId)
        {
            DataCollector.WithParameterValue("route_id", routeId);
            return this;
        }

        public RideNextAnalyticsEventDataCollector WithWorkoutId(int? workoutId)
        {
            DataCollector.WithParameterValue("workout_id", workoutId);
            return this;
        }

        public override string EventName => "ride_next_interaction";
    }
}
