/*
 * Wraps the async steps of starting a training in one of two error policies. Optional fetches let
 * cancellation through but swallow every other failure: they log it, show a warning toast if a
 * message was given, and return the type's default value. Mandatory fetches turn failures into a
 * TrainingStartException, choosing the caller's network or service reason by exception type.
 * ToUserMessage then maps that reason to a localized message for display.
 */
using System;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using ArApp.Bff.Client.Model.Exceptions;
using NLog;
using Sydenor.Backend.Auth.OAuth2;
using Sydenor.Backend.Translation;
using PeldaRia.Logging;
using Sydenor.UI.UIToolkit.Toasts;
using Sydenor.UI.Common.Styles;

namespace Sydenor.UI.Training
{
	/// <summary>
	/// Thrown when a training cannot start. Its message is the reason's enum name, and the original
	/// cause is kept as the inner exception.
	/// </summary>
	public class TrainingStartException : Exception
	{
		public TrainingStartFailureReason Reason { get; }

		public TrainingStartException(TrainingStartFailureReason reason, Exception innerEx = null) : base(
			reason.ToString(),
			innerEx)
		{
			this.Reason = reason;
		}
	}

	public static class TrainingStartUtils
	{
		private static readonly ILogger Log = SydenorLogger.GetLogger();

		/// <summary>
		/// callerName is filled in automatically with the calling member's name and is used only in
		/// log messages. userMessage is shown as a warning toast on failure when it is not null or
		/// empty.
		/// </summary>
		public static async Task<T> HandleOptionalTaskAsync<T>(Func<Task<T>> action,
			[CallerMemberName] string callerName = null, string userMessage = null)
		{
			try
			{
				return await action();
			}
			catch (OperationCanceledException)
			{
				// Cancellation is passed through unchanged, so the caller sees the cancellation
				// instead of receiving a default value.
				throw;
			}
			catch (TimeoutException ex)
			{
				TrainingStartUtils.Log.Warn(ex, "Optional data fetch failed with timeout [Caller: {CallerName}]", callerName);
				ShowWarningToast<T>(userMessage);
				// The default is null for reference types and zero or false for value types, so
				// callers must treat it as meaning no data.
				return default;
			}
			catch (HttpRequestException ex)
			{
				TrainingStartUtils.Log.Warn(
					ex,
					"Optional data fetch failed with http request exception [Caller: {CallerName}]",
					callerName);
				ShowWarningToast<T>(userMessage);
				return default;
			}
			catch (OAuth2InvalidGrantException ex)
			{
				TrainingStartUtils.Log.Warn(
					ex,
					"Optional data fetch failed with invalid grant exception [Caller: {CallerName}]",
					callerName);
				ShowWarningToast<T>(userMessage);
				return default;
			}
			catch (BffException ex)
			{
				// Backend client failures are logged as errors, unlike the network-level cases
				// above, which are logged as warnings.
				TrainingStartUtils.Log.Error(ex, "Optional data fetch failed with bff exception [Caller: {CallerName}]", callerName);
				ShowWarningToast<T>(userMessage);
				return default;
			}
			catch (Exception ex)
			{
				TrainingStartUtils.Log.Error(ex, "Optional data fetch failed with unknown exception [Caller: {CallerName}]", callerName);
				ShowWarningToast<T>(userMessage);
				return default;
			}
		}

		/// <summary>
		/// Every failure except cancellation becomes a TrainingStartException. Timeouts, HTTP
		/// failures and invalid grants map to networkReason. Other backend client exceptions
		/// usually map to serviceReason. Any other exception maps to Unknown.
		/// </summary>
		public static async Task<T> HandleMandatoryTaskAsync<T>(
			Func<Task<T>> action, TrainingStartFailureReason networkReason, TrainingStartFailureReason serviceReason)
		{
			try
			{
				return await action();
			}
			catch (OperationCanceledException)
			{
				throw;
			}
			catch (TimeoutException ex)
			{
				throw new TrainingStartException(networkReason, ex);
			}
			catch (HttpRequestException ex)
			{
				throw new TrainingStartException(networkReason, ex);
			}
			catch (OAuth2InvalidGrantException ex)
			{
				// An invalid OAuth grant is classed as a network failure, not a service failure.
				throw new TrainingStartException(networkReason, ex);
			}
			catch (BffException ex)
			{
				// A BffException is classified by its inner exception. If the inner exception is a
				// cancellation, including a TaskCanceledException, that inner exception is thrown
				// by itself, without the BffException around it. Inner network-type failures get
				// networkReason. Any other inner exception, or none at all, gets serviceReason.
				throw ex.InnerException switch
				{
					OperationCanceledException _ => ex.InnerException,
					HttpRequestException or TimeoutException or OAuth2InvalidGrantException =>
						new TrainingStartException(networkReason, ex),
					_ => new TrainingStartException(serviceReason, ex),
				};
			}
			catch (Exception ex)
			{
				// Any exception type not listed above, such as a NullReferenceException, becomes a
				// TrainingStartException with reason Unknown.
				throw new TrainingStartException(TrainingStartFailureReason.Unknown, ex);
			}
		}

		/// <summary>
		/// Uses the same exception mapping as the generic overload, for actions that return no
		/// value.
		/// </summary>
		public static async Task HandleMandatoryTaskAsync(
			Func<Task> action, TrainingStartFailureReason networkReason, TrainingStartFailureReason serviceReason)
		{
			try
			{
				await action();
			}
			catch (OperationCanceledException)
			{
				throw;
			}
			catch (TimeoutException ex)
			{
				throw new TrainingStartException(networkReason, ex);
			}
			catch (HttpRequestException ex)
			{
				throw new TrainingStartException(networkReason, ex);
			}
			catch (OAuth2InvalidGrantException ex)
			{
				throw new TrainingStartException(networkReason, ex);
			}
			catch (BffException ex)
			{
				throw ex.InnerException switch
				{
					OperationCanceledException _ => ex.InnerException,
					HttpRequestException or TimeoutException or OAuth2InvalidGrantException =>
						new TrainingStartException(networkReason, ex),
					_ => new TrainingStartException(serviceReason, ex),
				};
			}
			catch (Exception ex)
			{
				throw new TrainingStartException(TrainingStartFailureReason.Unknown, ex);
			}
		}

		/// <summary>
		/// Shows a toast only when a non-empty message was given. Otherwise an optional failure
		/// appears only in the log.
		/// </summary>
		private static void ShowWarningToast<T>(string message)
		{
			if (!string.IsNullOrEmpty(message))
			{
				new Toast(message, ToastStyle.Warning).Show();
			}
		}

		/// <summary>
		/// Each reason maps to a translation key made of "TrainingStartFailure" followed by the
		/// reason's name. A null exception makes ex?.Reason null, which matches no case and falls
		/// back to the unknown message, as does any reason not listed.
		/// </summary>
		public static string ToUserMessage(this TrainingStartException ex)
		{
			return ex?.Reason switch
			{
				TrainingStartFailureReason.Unknown => I18n.Get("TrainingStartFailureUnknown"),
				TrainingStartFailureReason.EventFetchNetworkError => I18n.Get("TrainingStartFailureEventFetchNetworkError"),
				TrainingStartFailureReason.EventFetchServiceError => I18n.Get("TrainingStartFailureEventFetchServiceError"),
				TrainingStartFailureReason.EventRegistrationsClosed => I18n.Get("TrainingStartFailureEventRegistrationsClosed"),
				TrainingStartFailureReason.EventNotEnterable => I18n.Get("TrainingStartFailureEventNotEnterable"),
				TrainingStartFailureReason.EventNotWatchable => I18n.Get("TrainingStartFailureEventNotWatchable"),
				TrainingStartFailureReason.EventOnlySmartTrainersAllowed => I18n.Get("TrainingStartFailureEventOnlySmartTrainersAllowed"),
				TrainingStartFailureReason.EventBikeToggleNetworkError => I18n.Get("TrainingStartFailureEventBikeToggleNetworkError"),
				TrainingStartFailureReason.EventBikeToggleServiceError => I18n.Get("TrainingStartFailureEventBikeToggleServiceError"),
				TrainingStartFailureReason.WorkoutFetchNetworkError => I18n.Get("TrainingStartFailureWorkoutFetchNetworkError"),
				TrainingStartFailureReason.WorkoutFetchServiceError => I18n.Get("TrainingStartFailureWorkoutFetchServiceError"),
				TrainingStartFailureReason.RouteFetchNetworkError => I18n.Get("TrainingStartFailureRouteFetchNetworkError"),
				TrainingStartFailureReason.RouteFetchServiceError => I18n.Get("TrainingStartFailureRouteFetchServiceError"),
				TrainingStartFailureReason.RouteConsistencyCheck => I18n.Get("TrainingStartFailureRouteConsistencyCheck"),
				TrainingStartFailureReason.SubscriptionFetchNetworkError => I18n.Get("TrainingStartFailureSubscriptionFetchNetworkError"),
				TrainingStartFailureReason.SubscriptionFetchServiceError => I18n.Get("TrainingStartFailureSubscriptionFetchServiceError"),
				TrainingStartFailureReason.ARDataFetchNetworkError => I18n.Get("TrainingStartFailureARDataFetchNetworkError"),
				TrainingStartFailureReason.ARDataFetchServiceError => I18n.Get("TrainingStartFailureARDataFetchServiceError"),
				TrainingStartFailureReason.ARDataFetchGeneralError => I18n.Get("TrainingStartFailureARDataFetchGeneralError"),
				TrainingStartFailureReason.AvatarFetchNetworkError => I18n.Get("TrainingStartFailureAvatarFetchNetworkError"),
				TrainingStartFailureReason.AvatarFetchServiceError => I18n.Get("TrainingStartFailureAvatarFetchServiceError"),
				TrainingStartFailureReason.AvatarFetchGeneralError => I18n.Get("TrainingStartFailureAvatarFetchGeneralError"),
				TrainingStartFailureReason.TimeSynchronizationFailed => I18n.Get("TrainingStartFailureTimeSynchronizationFailed"),
				_ => I18n.Get("TrainingStartFailureUnknown"), // Default fallback
			};
		}
	}
}
