/*
 * Decides which action the event detail buttons offer and carries that action out through the
 * event manager. SetData stores the view model and calls Update. Update maps status and
 * registration flags to an EventDetailState, sets the watch and start-list flags and hands the
 * state to the view. MainAction acts on the stored state, so Update must have run first; it
 * registers, unregisters or enters, then calls Update again. Entering and accepting an invitation
 * both go through RegisterAsync, which may ask for a password, shows a toast on each failure and
 * then returns false.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ArApp.Bff.Client.Model.Exceptions;
using NLog;
using Sydenor.Backend.ContentProvider;
using Sydenor.Backend.Event;
using Sydenor.Backend.Event.Content;
using Sydenor.Backend.Event.Invitation;
using Sydenor.Backend.Event.Invitation.Model;
using Sydenor.Backend.Event.Model;
using Sydenor.Backend.Http.RequestManager.Exceptions;
using Sydenor.Backend.Training.Command;
using Sydenor.Backend.Translation;
using Sydenor.Backend.Utils.Training;
using Sydenor.UI.Common.ScreenSystem;
using Sydenor.UI.Common.Styles;
using Sydenor.UI.Event.StartList;
using Sydenor.UI.Sys.RemoteAnalytics;
using Sydenor.UI.UIToolkit.Common.Analytics;
using Sydenor.UI.UIToolkit.Common.Dialogs;
using Sydenor.UI.UIToolkit.Toasts;
using PeldaRia.Logging;
using PeldaRia.UI;

namespace Sydenor.UI.UIToolkit.Detail
{
	public class EventButtonsController
	{
		#region State and data

		/// <summary>
		/// States the main button can show. Update picks one, and Invited wins over every
		/// status-based case.
		/// </summary>
		public enum EventDetailState
		{
			Invited,
			Joinable,
			Joined,
			EnterLobby,
			EnterEvent,
			CannotJoin,
			Ended
		}

		private ILogger log;
		/// <summary>
		/// Created on first use, so the logger is fetched once per controller.
		/// </summary>
		protected ILogger Log => log ?? (log = SydenorLogger.GetLogger(this));

		/// <summary>
		/// Compared with the code string of API errors: 400 is handled as registration closed, 401
		/// as a wrong password for a protected race.
		/// </summary>
		private const string EventRegistrationsClosedErrorCode = "400";
		private const string OnlineRaceProtectedByPasswordErrorCode = "401";

		protected IEventManager eventManager;
		private readonly EventButtons view;

		public bool WatchButtonEnabled { get; private set; }
		public bool StartListButtonEnabled { get; private set; }
		
		private EventDetailState currentState;
		
		private EventButtonsViewModel data;
		/// <summary>
		/// Set only when SetData receives the invitation subtype; its presence alone makes Update
		/// choose Invited.
		/// </summary>
		private EventInvitationButtonsViewModel invitationData;

		#endregion

		#region Public interface

		public EventButtonsController(EventButtons view)
		{
			this.view = view;
			// The event manager comes from the Caliburn.Micro IoC container instead of being
			// passed in.
			eventManager = Caliburn.Micro.IoC.Get<IEventManager>();
		}

		public void SetData(EventButtonsViewModel data)
		{
			this.data = data;
			if (data is EventInvitationButtonsViewModel invitation)
			{
				invitationData = invitation;
			}
			Update();
		}
		
		public void Update()
		{
			// Nothing to show until SetData has supplied a view model.
			if (data == null)
				return;
			
			// Determine state and buttons to show
			if (invitationData != null)
			{
				currentState = EventDetailState.Invited;
			}
			else if (data.Status == EventStatus.Finished)
			{
				currentState = EventDetailState.Ended;
			}
			else if (data.Status == EventStatus.Active)
			{
				// Being registered or still able to register both lead to EnterEvent, because
				// EnterAsync registers first when needed; anything else is CannotJoin.
				if (data.IsEnterable)
				{
					if (data.IsRegistered)
					{
						currentState = EventDetailState.EnterEvent;
					}
					else if (data.IsRegistrable)
					{
						currentState = EventDetailState.EnterEvent;
					}
					else
					{
						currentState = EventDetailState.CannotJoin;
					}
				}
				else
				{
					currentState = EventDetailState.CannotJoin;
				}
			}
			else if (data.Status == EventStatus.WarmUp)
			{
				// Same rule as for Active events, but the target is the lobby.
				if (data.IsEnterable)
				{
					if (data.IsRegistered)
					{
						currentState = EventDetailState.EnterLobby;
					}
					else if (data.IsRegistrable)
					{
						currentState = EventDetailState.EnterLobby;
					}
					else
					{
						currentState = EventDetailState.CannotJoin;
					}
				}
				else
				{
					currentState = EventDetailState.CannotJoin;
				}
			}
			else if (data.Status == EventStatus.Upcoming)
			{
				// Upcoming events cannot be entered yet, so registered users can only leave here.
				if (data.IsRegistered)
				{
					currentState = EventDetailState.Joined;
				}
				else if (data.IsRegistrable)
				{
					currentState = EventDetailState.Joinable;
				}
				else
				{
					currentState = EventDetailState.CannotJoin;
				}
			}

			// Watching needs a running session with at least one rider, e.g. WarmUp with 3
			// registered enables it and Upcoming never does.
			WatchButtonEnabled = data.RegisteredCount > 0 && data.Status is EventStatus.WarmUp or EventStatus.Active;
			// The start list is available for any status other than Finished, as long as at least
			// one rider has registered.
			StartListButtonEnabled = data.RegisteredCount > 0 && data.Status != EventStatus.Finished;
			
			// Update view
			view.ButtonUpdate(currentState);
		}

		public async Task MainAction()
		{
			if (data == null)
				return;
			
			// Analytics fire before the action, carrying the state value, even when the default
			// branch only logs a warning.
			AnalyticsExtensions.Fire("EventDetailScreen", $"event_{currentState.ToAnalyticValue()}");
			
			// Invited, CannotJoin and Ended have no main action; invitations use AcceptInvitation
			// and RejectInvitation instead.
			switch (currentState)
			{
				case EventDetailState.Joinable:
					await RegisterAsync();
					break;

				case EventDetailState.Joined:
					await Unregister();
					break;

				case EventDetailState.EnterLobby:
				case EventDetailState.EnterEvent:
					await EnterAsync();
					break;

				default:
					Log.Warn("Main event button shouldn't be visible in this state: {CurrentState}.", currentState);
					break;
			}
			
			// Runs after the awaited action, failed or not, so the buttons match the data as it
			// now stands.
			Update();
		}
		
		public void Watch()
		{
			if (data == null)
				return;
			
			// Watch mode starts a training session on the event session and route without
			// registering the user.
			UIController.Instance.AppCommandDispatcher.Dispatch(new StartTrainingCommand(new TrainingPrepareSettingsData
			{
				EventSessionId = data.EventId,
				RouteId = data.Route.Id,
				WatchMode = true,
			}, null));
		}
		
		public void ShowStartList()
		{
			if (data == null)
				return;

			// UIScreen chooses the concrete start list class from the desktop and mobile variants
			// listed.
			StartListScreenBase startList = UIScreen.CreateScreen<
				StartListScreenBase,
				StartListScreenDesktop,
				StartListScreenMobile,
				StartListScreenDesktop
				>();
			startList.Controller.EventData = new StartListScreenController.StartListEventData
			{
				Type = data.Type,
				Id = data.EventId,
				LeaderFirebaseUid = data.GroupRideLeaderFirebaseUid,
			};
			Screens.Push(startList);
		}
		
		private async Task EnterAsync(string invitationId = null)
		{
			// RegisterAsync returns true at once for registered users. A false result from
			// cancelling, an error or a detached view stops here, before training starts.
			if (!await RegisterAsync(invitationId))
				return;
			
			UIController.Instance.AppCommandDispatcher.Dispatch(new StartTrainingCommand(TrainingPrepareSettingsData.CreateEvent(data.EventId, data.Route.Id), null));
		}

		public async Task AcceptInvitation()
		{
			if (invitationData == null)
			{
				Log.Error("No invitation to accept, buttons shouldn't be even visible.");
				return;
			}
			
			// The invitation id goes with the registration request, and a password dialog can
			// still appear for protected events.
			var registered = await RegisterAsync(invitationData.InvitationId);
			if (registered)
			{
				// Remove invitation detail from screen stack and open event detail
				Screens.Remove(Screens.GetScreen(screen => screen is DetailContentScreen { Address: { ScreenType: ScreenType.EventInvitationDetailScreen } }));
				// Navigation happens only on success. On failure, RegisterAsync has already shown
				// a toast and the invitation screen stays.
				Screens.Push(new EventDetailScreenAddress(invitationData.SessionId));
			}
		}
		
		public async Task RejectInvitation()
		{
			if (invitationData == null)
			{
				Log.Error("No invitation to reject, buttons shouldn't be even visible.");
				return;
			}
			
			// If rejecting throws, the exception reaches the caller and the invitation screen is
			// not removed.
			await eventManager.RejectInvitationAsync(invitationData.InvitationId);
			
			// Remove invitation detail from screen stack
			Screens.Remove(Screens.GetScreen(screen => screen is DetailContentScreen { Address: { ScreenType: ScreenType.EventInvitationDetailScreen } }));
		}

		private async Task<bool> RegisterAsync(string invitationId = null)
		{
			// Already registered counts as success without any request, so entering goes straight
			// to starting training.
			if (data.IsRegistered)
				return true;
			
			try
			{
				string password = null;
				if (data.IsPasswordSecured)
				{
					var passwordDialog = new PasswordDialog();
					Screens.ShowUitkDialog(passwordDialog);
					var result = await passwordDialog.Lifetime.Task;
					// Any result that is not a string ends registration without sending a request.
					if (result is not string value)
						return false;

					password = value;
				}

				// The request is cancelled after 60 seconds, and that cancellation lands in the
				// OperationCanceledException handler below.
				using var cts = new CancellationTokenSource(TimeSpan.FromSeconds(60));

				await eventManager.RegisterAsync(data.EventId, password, invitationId, cts.Token);
				
				// Edge case: Scene had been changed in the meanwhile, show nothing
				if (view.Root.panel == null)
					return false;
				
				return true;
			}
			catch (OperationCanceledException)
			{
				Log.Warn("Event registration cancelled by user.");
				
				return false;
			}
			catch (BffApiErrorException ex)
			{
				// Each known code gets its own toast message. Any other BffApiErrorException gets
				// the generic API message and is logged with the exception.
				if (ex.Error?.Code == OnlineRaceProtectedByPasswordErrorCode)
				{
					new Toast(I18n.Get("EventPasswordWrongErrorMessage"), ToastStyle.Error).Show();
					Log.Warn("Event registration API error " + ex.Error?.Code + ": Wrong password entered.");
				}
				else if (ex.Error?.Code == EventRegistrationsClosedErrorCode)
				{
					new Toast(I18n.Get("EventTooLateToJoinErrorMessage"), ToastStyle.Error).Show();
					Log.Warn("Event registration API error " + ex.Error?.Code + ": Too late to join the event.");
				}
				else
				{
					new Toast(I18n.Get("EventJoinApiErrorMessage"), ToastStyle.Error).Show();
					Log.Warn(ex, "Event registration API error: " + ex.Error?.Code);
				}

				return false;
			}
			catch (Exception ex)
			{
				// Any other failure, including one thrown while the password dialog is awaited,
				// shows the generic join error.
				new Toast(I18n.Get("EventJoinErrorMessage"), ToastStyle.Error).Show();
				Log.Warn(ex, "Event registration error: " + ex.Message);
				
				return false;
			}
		}

		private async Task Unregister()
		{
			try
			{
				// Failures are reported through toasts and logs and are not rethrown, so
				// MainAction still calls Update afterwards.
				await eventManager.UnregisterAsync(data.EventId);
			}
			catch (ApiGatewayValidationException ex)
			{
				// Error can return different message and code, format it here
				if (ex.Error.Code == EventRegistrationsClosedErrorCode)
				{
					// Code 400 means registration has closed and is shown as a warning instead of
					// an error.
					new Toast(I18n.Get("EventRegistrationClosedErrorMessage"), ToastStyle.Warning).Show();
					Log.Warn("Event unregistration API error " + ex.Error.Code + ": Registration closed.");
				}
				else
				{
					new Toast(I18n.Get("EventErrorMessage"), ToastStyle.Error).Show();
					Log.Warn(ex, "Event unregistration API error: " + ex.Error.Code);
				}
			}
			catch (Exception ex)
			{
				new Toast(I18n.Get("EventErrorMessage"), ToastStyle.Error).Show();
				Log.Warn(ex, "Event unregistration error: " + ex.Message);
			}
		}

		#endregion
	}
}
