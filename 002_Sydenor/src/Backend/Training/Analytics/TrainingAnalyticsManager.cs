/*
 * Sends activity lifecycle analytics events: a start request when an activity begins, and a
 * completion for each warm-up, cool-down or route training. Each completion registers an
 * ActivityCompletedAnalyticsContextCollector before sending activity_completed, one of the events
 * that context applies to, so registration comes first. Starting an activity unregisters that
 * context by name and registers the base context. Every method catches any exception and logs a
 * warning, so analytics failures never reach the caller.
 */
using System.Threading.Tasks;
using JetBrains.Annotations;
using MPCommon.Messages;
using NLog;
using Sydenor.Backend.Training.Riders;
using Sydenor.Backend.Training.Route;
using Sydenor.Backend.Utils.DateTimeHelper;
using Sydenor.Backend.Utils.Training;
using PeldaRia.Analytics;
using PeldaRia.Logging;

namespace Sydenor.Backend.Training.Analytics
{
	[UsedImplicitly]
	public class TrainingAnalyticsManager : ITrainingAnalyticsManager
	{
		private static readonly ILogger Log = SydenorLogger.GetLogger();

		private readonly IAnalyticEventManager analyticEventManager;
		private readonly IServerDateTimeProvider serverDateTimeProvider;
		private readonly IAnalyticDataRegistration analyticDataRegistration;

		public TrainingAnalyticsManager(
			IAnalyticEventManager analyticEventManager,
			IServerDateTimeProvider serverDateTimeProvider,
			IAnalyticDataRegistration analyticDataRegistration)
		{
			this.analyticEventManager = analyticEventManager;
			this.serverDateTimeProvider = serverDateTimeProvider;
			this.analyticDataRegistration = analyticDataRegistration;
		}

		public async Task SendActivityStartRequestedAsync(TrainingPrepareSettingsData settings, bool deviceReady)
		{
			try
			{
				// Drops the completion context that a previous activity registered, before the new
				// activity's base context is registered.
				analyticDataRegistration.UnregisterContext("activity_completed_context");
				analyticEventManager.CreateContextDataCollector<ActivityBaseContextCollector>()
					.WithStartUtc(serverDateTimeProvider.ServerTimeUtc)
					.WithHourOffset(System.DateTimeOffset.Now.Offset.Hours)
					.WithSettings(settings)
					.WithPowerSource(deviceReady)
					.Register();
				// Both events use the settings' EventSessionId as the unique id. The tutorial
				// event goes out only for tutorial rides, after the start request.
				await analyticEventManager.CreateEventDataCollector("activity_start_requested")
					.WithUniqueId(settings.EventSessionId)
					.SendAsync();

				if (settings.Tutorial)
				{
					await analyticEventManager.CreateEventDataCollector("tutorial_ride_started")
						.WithUniqueId(settings.EventSessionId)
						.SendAsync();
				}
			}
			catch (System.Exception e)
			{
				Log.Warn(e, "Send event: activity start requested was failed");
			}
		}

		public async Task SendActivityCompletedAsync(WarmupTraining warmup, bool videoAvailable, ConnectionLimitationStatus status, double powerRation)
		{
			try
			{
				// Warm-up has no route data, so video, connection limitation and power
				// availability come from the arguments. WithPowerAvailability caps the ratio at 1.
				analyticEventManager
					.CreateContextDataCollector<ActivityCompletedAnalyticsContextCollector>()
					.WithWarmUp(warmup)
					.WithVideoDisplay(videoAvailable)
					.WithMpLimitation(status)
					.WithPowerAvailability(powerRation)
					.Register();

				await analyticEventManager.CreateEventDataCollector("activity_completed")
					.WithUniqueId(warmup.TrainingSessionId.ToString())
					.WithUniqueId("warmup")
					.SendAsync();
			}
			catch (System.Exception e)
			{
				Log.Warn(e, "Send event: activity completed (warmup) was failed");
			}
		}

		public async Task SendActivityCompletedAsync(CooldownTraining cooldown, bool videoAvailable, ConnectionLimitationStatus status, double powerRation)
		{
			try
			{
				// Cool-down follows the warm-up path, with the phase and the "cooldown" label in
				// place of warm-up's.
				analyticEventManager
					.CreateContextDataCollector<ActivityCompletedAnalyticsContextCollector>()
					.WithCoolDown(cooldown)
					.WithVideoDisplay(videoAvailable)
					.WithMpLimitation(status)
					.WithPowerAvailability(powerRation)
					.Register();

				await analyticEventManager.CreateEventDataCollector("activity_completed")
					.WithUniqueId(cooldown.TrainingSessionId.ToString())
					.WithUniqueId("cooldown")
					.SendAsync();
			}
			catch (System.Exception e)
			{
				Log.Warn(e, "Send event: activity completed (cooldown) was failed");
			}
		}

		public async Task SendActivityCompletedAsync<TRider>(BaseRouteTraining<TRider> training, bool videoAvailable, double powerRation) where TRider : BaseRouteRider
		{
			try
			{
				// This overload takes no status, so mp_limitation keeps the empty string
				// WithAnalyticData derived from None, and drafting and pin teleport stay false.
				analyticEventManager.CreateContextDataCollector<ActivityCompletedAnalyticsContextCollector>()
					.WithAnalyticData(training)
					.WithVideoDisplay(videoAvailable)
					.WithPowerAvailability(powerRation)
					.Register();

				await analyticEventManager.CreateEventDataCollector("activity_completed")
					.WithUniqueId(training.TrainingSessionId.ToString())
					.WithUniqueId(training.AnalyticTrainingType.ToString())
					.SendAsync();
			}
			catch (System.Exception e)
			{
				Log.Warn(e, "Send event: activity completed (workout) was failed");
			}
		}

		public async Task SendActivityCompletedAsync(IRouteActivityAnalyticsData analyticsData)
		{
			try
			{
				// After WithAnalyticData's defaults, the route data supplies its own connection
				// limitation and drafting flag. The pin teleport flag comes from the training's
				// DistanceChanged.
				analyticEventManager.CreateContextDataCollector<ActivityCompletedAnalyticsContextCollector>()
					.WithAnalyticData(analyticsData.Training)
					.WithVideoDisplay(analyticsData.VideoAvailable)
					.WithMpLimitation(analyticsData.ConnectionLimitation)
					.WithDrafting(analyticsData.DraftingEnabled)
					.WithPinTeleportUsed(analyticsData.Training.DistanceChanged)
					.WithPowerAvailability(analyticsData.GetPowerAvailableRatio())
					.Register();

				var completeEvent = analyticEventManager.CreateEventDataCollector("activity_completed");

				await completeEvent
					.WithUniqueId(analyticsData.Training.TrainingSessionId.ToString())
					.WithUniqueId(analyticsData.Training.AnalyticTrainingType.ToString())
					.SendAsync();

				// Tutorial rides also send tutorial_ride_completed with the same two unique id
				// values, and the registered context applies to that event too.
				if (analyticsData.TutorialMode)
				{
					await analyticEventManager.CreateEventDataCollector("tutorial_ride_completed")
						.WithUniqueId(analyticsData.Training.TrainingSessionId.ToString())
						.WithUniqueId(analyticsData.Training.AnalyticTrainingType.ToString())
						.SendAsync();
				}
			}
			catch (System.Exception e)
			{
				Log.Warn(e, "Send event: activity completed (route training) was failed");
			}
		}

		public async Task SendActivityCompletedAsync()
		{
			try
			{
				// Sends a bare activity_completed without registering a context or setting a
				// unique id.
				await analyticEventManager.CreateEventDataCollector("activity_completed")
					.SendAsync();
			}
			catch (System.Exception e)
			{
				Log.Warn(e, "Send event: activity completed was failed");
			}
		}
	}
}
