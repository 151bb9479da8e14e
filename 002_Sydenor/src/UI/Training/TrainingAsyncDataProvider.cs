/*
 * Starts two background fetches as soon as it is constructed: a ride-next recommendation and the
 * segments of the configured route. It exposes their results through properties. Each fetch is
 * wrapped so that a failure is logged and leaves its field null instead of stopping
 * initialization. Once both fetches finish, the initialized flag is set and the optional callback
 * runs. Reading a property before then only logs a warning and returns whatever is already stored,
 * which may be null. Marking the rider as banned hides the recommendation even after it has been
 * fetched.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using ArApp.Bff.Client.Model.Exceptions;
using Caliburn.Micro;
using NLog;
using Sydenor.Backend.Auth.OAuth2;
using Sydenor.Backend.Avatar;
using Sydenor.Backend.Recommendation;
using Sydenor.Backend.Recommendation.Model;
using Sydenor.Backend.Route;
using Sydenor.Backend.Route.RouteSegments.Model;
using Sydenor.Backend.Training.Settings;
using Sydenor.Backend.User;
using PeldaRia.Logging;
using PeldaRia.Utils.Threading;

namespace Sydenor.UI.Training
{
	public class TrainingAsyncDataProvider
	{
		public RideNextRecommendationViewModel RideNext
		{
			get
			{
				if (!this.initialized)
				{
					TrainingAsyncDataProvider.Log.Warn("The initialization is not completed yet");
				}

				if (this.rideNext == null)
				{
					TrainingAsyncDataProvider.Log.Warn("The ride next data not available");
				}

				// The ban is checked each time the property is read, so calling SetRiderBanned
				// after the fetch has completed still hides the result.
				return this.isRiderBanned ? null : this.rideNext;
			}
		}

		public List<RouteSegment> RouteSegments
		{
			get
			{
				if (!this.initialized)
				{
					TrainingAsyncDataProvider.Log.Warn("The initialization is not completed yet");
				}

				return this.routeSegments;
			}
		}

		public TrainingAsyncDataProvider(TrainingScreenSettings settings, Action onInitializationAction = null)
		{
			this.recommendationManager = IoC.Get<RecommendationManager>();
			this.routeManager = IoC.Get<IRouteManager>();
			this.userAvatarManager = IoC.Get<IUserAvatarManager>();
			this.userProfileManager = IoC.Get<IUserProfileManager>();

			this.settings = settings;
			this.onInitializationAction = onInitializationAction;

			// The async call is not awaited, so the constructor returns before any data arrives.
			// Callers learn that loading has finished only through onInitializationAction.
			this.InitializeAsync().AsyncCall();
		}

		public void SetRiderBanned()
		{
			this.isRiderBanned = true;
		}

		/// <summary>
		/// A route with Id 0 counts as no route.
		/// </summary>
		private bool HasRoute => this.settings.Route != null && this.settings.Route.Id != 0;
		private bool HasVideoRoute => this.HasRoute && this.settings.Route.IsVideoRoute;

		private async Task InitializeAsync()
		{
			var rideNextTask = FetchSafeAsync(this.FetchRideNextAsync, "Ride Next Recommendation");
			var routeSegmentsTask = FetchSafeAsync(this.FetchRouteSegmentsAsync, "Route Segments");

			// Both fetches run at the same time. FetchSafeAsync catches every exception, so
			// WhenAll completes and the callback runs even when both fetches fail.
			await Task.WhenAll(rideNextTask, routeSegmentsTask);

			this.initialized = true;
			this.onInitializationAction?.Invoke();
		}

		private async Task FetchRideNextAsync()
		{
			// A recommendation is fetched only for a classic ride on a route with a non-zero Id.
			if (!this.HasRoute || !this.settings.IsClassicRide())
			{
				return;
			}

			var result = await this.recommendationManager.GetRideNextRecommendationAsync(this.settings.Route.Id);
			this.rideNext = result;
		}

		private async Task FetchRouteSegmentsAsync()
		{
			if (!this.HasVideoRoute)
			{
				return;
			}

			// Segments need a video route and either a classic ride or a race.
			if (!this.settings.IsClassicRide() && !this.settings.IsRace())
			{
				return;
			}

			// The bike type sent to the route service is "road" when the user's avatar has a road
			// bike and "timetrial" otherwise.
			var bikeType = this.userAvatarManager.HasRoadBike() ? "road" : "timetrial";
			var profile = await this.userProfileManager.GetUserAsync();

			if (profile == null)
			{
				TrainingAsyncDataProvider.Log.Warn("Cannot fetch route segments - user profile not available");
				return;
			}

			var routeSegments = await this.routeManager.GetRouteSegmentsAsync(
				this.settings.Route.Id,
				bikeType,
				profile);

			this.routeSegments = routeSegments;
		}

		/// <summary>
		/// Runs one fetch and logs any exception by category. Cancellations, timeouts, HTTP
		/// failures and invalid OAuth grants are logged as warnings, and anything else as an error.
		/// Nothing is rethrown, so on failure the target field simply stays unset.
		/// </summary>
		private static async Task FetchSafeAsync(Func<Task> task, string feature)
		{
			try
			{
				await task();
			}
			catch (TaskCanceledException ex)
			{
				TrainingAsyncDataProvider.Log.Warn(ex, "Failed to fetch {Feature} due to task cancellation, cause: {Message}", feature, ex.Message);
			}
			catch (TimeoutException ex)
			{
				TrainingAsyncDataProvider.Log.Warn(ex, "Failed to fetch {Feature} due to timeout, cause: {Message}", feature, ex.Message);
			}
			catch (HttpRequestException ex)
			{
				TrainingAsyncDataProvider.Log.Warn(ex, "Failed to fetch {Feature} due to http request failure, cause: {Message}", feature, ex.Message);
			}
			catch (OAuth2InvalidGrantException ex)
			{
				TrainingAsyncDataProvider.Log.Warn(ex, "Failed to fetch {Feature} due to invalid OAuth grant, cause: {Message}", feature, ex.Message);
			}
			catch (Exception ex)
			{
				TrainingAsyncDataProvider.Log.Error(ex, "Failed to fetch {Feature}, cause: {Message}", feature, ex.Message);
			}
		}

		private static readonly ILogger Log = SydenorLogger.GetLogger();

		private readonly TrainingScreenSettings settings;
		/// <summary>
		/// Set only after both fetches have finished; the properties read it only to decide whether
		/// to log a warning.
		/// </summary>
		private bool initialized;
		private bool isRiderBanned;

		private readonly Action onInitializationAction;

		private readonly RecommendationManager recommendationManager;
		private readonly IRouteManager routeManager;
		private readonly IUserAvatarManager userAvatarManager;
		private readonly IUserProfileManager userProfileManager;

		private RideNextRecommendationViewModel rideNext;
		private List<RouteSegment> routeSegments;
	}
}
