/*
 * Event detail controller that turns the event's status and registration into one main button
 * state and dispatches clicks on that button. Update recomputes the state every frame and raises a
 * changed flag when it differs. UpdateMainEventButton consumes that flag, so the view restyles the
 * button once per change. Set recomputes the state without raising the flag, so the view forces
 * its first update. Clicks send an analytics interaction, then register, unregister or enter
 * through the base class. The watch action starts training in watch mode.
 */
using Sydenor.Backend.Translation;
using System;
using System.Threading.Tasks;
using Caliburn.Micro;
using Sydenor.Backend.Event.Model;
using Sydenor.Backend.Http.RequestManager.Exceptions;
using Sydenor.Backend.Utils.Training;
using Sydenor.UI.Common.Styles;
using Sydenor.UI.Event.Dialogs;
using Sydenor.UI.Sys.RemoteAnalytics;
using Sydenor.Backend.Training.Command;
using Sydenor.UI.Training.Command;
using Sydenor.UI.UIToolkit.Toasts;

namespace Sydenor.UI.Event.Content
{
    public class EventDetailActionButtonsController : BaseEventInvitationDetailActionButtonsController
    {
        private const string MainEventInteractionName = "event";

        private IUiAnalyticsManager uiAnalyticsManager;

        /// <summary>
        /// Set by Update when the state moves and cleared by UpdateButtonStateIfChanged, so each
        /// change is reported once.
        /// </summary>
        private bool changed = false;

        private EventDetailButtonState currentState;

        protected override void Awake()
        {
            base.Awake();

            uiAnalyticsManager = IoC.Get<IUiAnalyticsManager>();
        }

        /// <summary>
        /// Null data fails the property pattern, so the result is false. Otherwise watching needs
        /// at least one registration and a warm-up or active event.
        /// </summary>
        public bool WatchButtonEnabled => data is { RegisteredCount: > 0 } && data.Status is EventStatus.WarmUp or EventStatus.Active;

        protected override void Update()
        {
            base.Update();

            var newState = GetState();

            if (newState == currentState)
                return;

            currentState = newState;

            changed = true;
        }

        public override void Set(EventButtonsViewModel eventContentData)
        {
            base.Set(eventContentData);

            // No changed flag is raised here, so the caller has to pass force to apply this state.
            currentState = GetState();
        }

        public bool UpdateMainEventButton(Action<EventDetailButtonState> updateFunc, bool force = false)
        {
            // With force the callback runs even when the flag is clear, and the flag is left as it
            // was.
            if (!UpdateButtonStateIfChanged(out EventDetailButtonState buttonState) && !force)
                return false;

            updateFunc(buttonState);
            return true;
        }

        public async Task MainEventButtonClicked()
        {
            if (data == null)
                return;

            // Hidden, CannotJoin and any other state fall through, with no action and no
            // analytics.
            switch (currentState)
            {
                case EventDetailButtonState.Register:
                    uiAnalyticsManager.SendInteraction(this, MainEventInteractionName, currentState.ToAnalyticValue());

                    // No password is passed, so a secured event opens the password dialog through
                    // the base class.
                    await RegisterAsync();

                    break;
                case EventDetailButtonState.Unregister:
                    uiAnalyticsManager.SendInteraction(this, MainEventInteractionName, currentState.ToAnalyticValue());

                    await Unregister();

                    break;
                // Lobby and event entry use the same flow; only the label and icon in the view
                // differ.
                case EventDetailButtonState.EnterLobby:
                case EventDetailButtonState.EnterEvent:
                    uiAnalyticsManager.SendInteraction(this, MainEventInteractionName, currentState.ToAnalyticValue());

                    await EnterAsync();

                    break;
            }
        }

        public void WatchButtonClicked()
        {
            // Builds the settings directly with WatchMode set, instead of through CreateEvent.
            // Needs data and data.Route to be set.
            UIController.Instance.AppCommandDispatcher.Dispatch(new StartTrainingCommand(new TrainingPrepareSettingsData
            {
                EventSessionId = data.EventId,
                RouteId = data.Route.Id,
                WatchMode = true
            }));
        }

        private bool UpdateButtonStateIfChanged(out EventDetailButtonState buttonState)
        {
            // buttonState always receives the current state, even when false is returned, so
            // forced callers get a valid value.
            buttonState = currentState;

            if (data == null)
                return false;

            if (!changed)
                return false;

            changed = false;
            return true;
        }

        /// <summary>
        /// Example: Upcoming and not registered gives Register; WarmUp with IsEnterable false gives
        /// CannotJoin; Active and enterable gives EnterEvent. Any status not listed throws.
        /// </summary>
        private EventDetailButtonState GetState()
        {
            switch (data.Status)
            {
                case EventStatus.Upcoming:
                    return !data.IsRegistered ? EventDetailButtonState.Register : EventDetailButtonState.Unregister;

                case EventStatus.WarmUp:
                    if (!data.IsEnterable)
                        return EventDetailButtonState.CannotJoin;

                    return EventDetailButtonState.EnterLobby;

                case EventStatus.Active:
                    if (!data.IsEnterable)
                        return EventDetailButtonState.CannotJoin;

                    return EventDetailButtonState.EnterEvent;

                case EventStatus.Finished:
                    return EventDetailButtonState.Hidden;

                default:
                    throw new NotImplementedException();
            }
        }

        private async Task Unregister()
        {
            try
            {
                await eventManager.UnregisterAsync(data.EventId);
            }
            catch (ApiGatewayValidationException ex)
            {
                // Code "400" means registration is already closed; it is shown as a warning rather
                // than an error.
                if (ex.Error.Code == EventRegistrationsClosedErrorCode)
                {
                    new Toast(I18n.Get("EventRegistrationClosedErrorMessage"), ToastStyle.Warning).Show();
                    log.Warn($"Event unregistration API error {ex.Error.Code}: Registration closed.");
                }
                else
                {
                    new Toast(I18n.Get("EventErrorMessage"), ToastStyle.Error).Show();
                    log.Warn(ex, $"Event unregistration API error: {ex.Error.Code}");
                }
            }
            catch (Exception ex)
            {
                new Toast(I18n.Get("EventErrorMessage"), ToastStyle.Error).Show();
                log.Warn(ex, $"Event unregistration error: {ex.Message}");
            }
        }
    }
}
