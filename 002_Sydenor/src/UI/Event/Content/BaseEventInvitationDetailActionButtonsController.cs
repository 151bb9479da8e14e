/*
 * Shared controller logic for the event action buttons. It holds the event's button view model,
 * drives a route video download component, decides whether the start list button shows, and runs
 * the registration and entry flow. Awake must run before Set, because Set uses the download
 * component. Update does nothing until Set supplies data, then asks the event manager for event
 * details every 30 seconds. The view polls the Update*Button methods with callbacks that are
 * called only when state changed or an update is forced. RegisterAsync and EnterAsync call each
 * other again through the password dialog.
 */
using ScreenSystem = Sydenor.UI.Common.ScreenSystem;
using Sydenor.Backend.Translation;
using System;
using System.Threading;
using System.Threading.Tasks;
using Caliburn.Micro;
using Sydenor.Backend.Event;
using Sydenor.Backend.Event.Model;
using Sydenor.Backend.Http.RequestManager.Exceptions;
using Sydenor.Backend.Route.Video;
using PeldaRia.Utils.Clocks;
using PeldaRia.Utils.Threading;
using Sydenor.Backend.Utils.Training;
using Sydenor.UI.Common.Content.ContainerViews.DetailPage;
using Sydenor.UI.Common.Content.ContainerViews.DetailPage.ControlComponents;
using Sydenor.UI.Common.Dialog;
using Sydenor.UI.Common.Styles;
using Sydenor.UI.Event.Dialogs;
using Sydenor.UI.UIToolkit.Toasts;
using PeldaRia.UI;
using PeldaRia.UI.Controller;
using ArApp.Bff.Client.Model.Exceptions;

namespace Sydenor.UI.Event.Content
{
    public abstract class BaseEventInvitationDetailActionButtonsController : ViewController
    {
        /// <summary>
        /// Protected so subclasses can match it too: the unregistration handler in the derived
        /// controller compares API error codes with it.
        /// </summary>
        protected const string EventRegistrationsClosedErrorCode = "400";
        private const string OnlineRaceProtectedByPasswordErrorCode = "401";

        /// <summary>
        /// Seconds between the event detail requests started by Update.
        /// </summary>
        private const float OnlineRacesAutoRefreshInterval = 30f;

        private VideoDownloadControlComponent downloadComponent;

        protected IEventManager eventManager = null;
        protected EventButtonsViewModel data = null;

        /// <summary>
        /// Time of the last detail request. Awake seeds it, so the first request comes one interval
        /// after Awake rather than on the first frame.
        /// </summary>
        private TimeSpan LastEventStateCheckAttempt { get; set; }

        protected override void Awake()
        {
            // Fails at Awake when no event manager is registered, so the rest of the class uses
            // eventManager without null checks.
            eventManager = IoC.Get<IEventManager>() ?? throw new Exception("eventManager not provided by IoC!");
            downloadComponent = AddComponent<VideoDownloadControlComponent>();
            LastEventStateCheckAttempt = Clock.Now;
        }

        protected virtual void Update()
        {
            if (data == null)
                return;

            if (Clock.SecondsSince(LastEventStateCheckAttempt) > OnlineRacesAutoRefreshInterval)
            {
                // The timestamp is reset before the request starts, so a slow or failing request
                // still waits a full interval before the next one.
                LastEventStateCheckAttempt = Clock.Now;

                // Started without awaiting, so Update never blocks; nothing here reads the
                // request's result.
                eventManager.GetEventDetailAsync(data.EventId).AsyncCall();
            }
        }

        public virtual void Set(EventButtonsViewModel eventContentData)
        {
            data = eventContentData;

            // With no data or no route, the download component is given the default route id.
            downloadComponent.SetRoute(eventContentData?.Route?.Id ?? default);
        }

        public bool UpdateDownloadButton(Action<RouteVideoDownloadStatus, RouteVideoDownloadProgress> updateFunc, bool force = false)
        {
            // The component reports whether its status changed since the last check. With force
            // the callback still runs on the current values, which the view uses for the first
            // render.
            if (!downloadComponent.UpdateButtonStateIfChanged(
                    out RouteVideoDownloadStatus buttonState,
                    out RouteVideoDownloadProgress downloadProgress) && !force)
                return false;

            updateFunc(buttonState, downloadProgress);
            return true;
        }

        public void DownloadButtonClicked()
        {
            downloadComponent.DownloadClicked();
        }

        public bool UpdateStartListButton(Action<bool> updateFunc, bool buttonActive)
        {
            // Returns false when the button already matches: visible with registrations, or hidden
            // with none. Example: RegisteredCount 3 and buttonActive false calls updateFunc(true)
            // and returns true; RegisteredCount 0 and buttonActive false returns false.
            if (data == null || data.RegisteredCount > 0 && buttonActive || data.RegisteredCount <= 0 && !buttonActive)
                return false;

            updateFunc(data.RegisteredCount > 0);

            return true;
        }

        public void StartListButtonClicked()
        {
            if (data == null)
                return;

            // The four type arguments give the base screen type and the desktop, mobile and
            // fallback variants. The screen receives the event type, id and group ride leader uid.
            var screen = UIScreen.CreateScreen<StartList.StartListScreenBase, StartList.StartListScreenDesktop, StartList.StartListScreenMobile,
                StartList.StartListScreenDesktop>();

            screen.Controller.EventData = new StartList.StartListScreenController.StartListEventData
            {
                Type = data.Type,
                Id = data.EventId,
                LeaderFirebaseUid = data.GroupRideLeaderFirebaseUid
            };

            UI.Common.ScreenSystem.Screens.Push(screen);
        }

        /// <summary>
        /// An already-registered event skips the backend and still fires onRegistration. A
        /// password-secured event with no password opens the dialog and returns PasswordRequired at
        /// once; the dialog later calls RegisterAsync or EnterAsync again with the typed password
        /// and without this token. Failures are shown as a toast, logged and returned as Error
        /// instead of being thrown.
        /// </summary>
        protected async Task<RegistrationResult> RegisterAsync(string password = default, string invitationId = null, bool enterAfter = false, Action onRegistration = null, CancellationToken ct = default)
        {
            if (data.IsRegistered)
            {
                onRegistration?.Invoke();

                return RegistrationResult.Registered;
            }

            try
            {
                if (data.IsPasswordSecured && string.IsNullOrEmpty(password))
                {
                    ShowPasswordDialog(pwd =>
                    {
                        if (enterAfter)
                        {
                            // When entry was requested, the retry goes through EnterAsync, so
                            // training still starts after the password registration succeeds.
                            EnterAsync(pwd, invitationId).AsyncCall();

                            return;
                        }

                        RegisterAsync(pwd, invitationId, enterAfter, onRegistration).AsyncCall();
                    });

                    return RegistrationResult.PasswordRequired;
                }

                // If ct is cancelled, the OperationCanceledException is caught below and turned
                // into Error.
                await eventManager.RegisterAsync(data.EventId, password, invitationId, ct);

                onRegistration?.Invoke();

                return RegistrationResult.Registered;
            }
            catch (OperationCanceledException)
            {
                log.Warn($"Event registration cancelled by user.");
                return RegistrationResult.Error;
            }
            catch (BffApiErrorException ex)
            {
                // Handle password dependent or blocking API error codes
                if (ex.Error?.Code == OnlineRaceProtectedByPasswordErrorCode)
                {
                    // The ?. on Error means an exception without an error body falls through to
                    // the generic API message.
                    new Toast(I18n.Get("EventPasswordWrongErrorMessage"), ToastStyle.Error).Show();
                    log.Warn($"Event registration API error {ex.Error?.Code}: Wrong password entered.");
                }
                else if (ex.Error?.Code == EventRegistrationsClosedErrorCode)
                {
                    new Toast(I18n.Get("EventTooLateToJoinErrorMessage"), ToastStyle.Error).Show();
                    log.Warn($"Event registration API error {ex.Error?.Code}: Too late to join the event.");
                }
                else
                {
                    new Toast(I18n.Get("EventJoinApiErrorMessage"), ToastStyle.Error).Show();
                    log.Warn(ex, $"Event registration API error: {ex.Error?.Code}");
                }

                return RegistrationResult.Error;
            }
            catch (Exception ex)
            {
                new Toast(I18n.Get("EventJoinErrorMessage"), ToastStyle.Error).Show();

                log.Warn(ex, $"Event registration error: {ex.Message}");

                return RegistrationResult.Error;
            }
        }

        protected async Task EnterAsync(string password = null, string invitationId = null)
        {
            // Registration, including the backend call, gets 60 seconds; a timeout cancels the
            // token and RegisterAsync returns Error.
            var cancellationTokenSource = new CancellationTokenSource(TimeSpan.FromSeconds(60));
            var ct = cancellationTokenSource.Token;
            var registrationResult = await RegisterAsync(password, invitationId, enterAfter: true, ct: ct);

            // PasswordRequired also stops here because the dialog callback calls EnterAsync again
            // and starts training from there.
            if (registrationResult == RegistrationResult.Error || registrationResult == RegistrationResult.PasswordRequired)
            {
                cancellationTokenSource.Dispose();

                return;
            }

            // Needs data.Route to be set, because its id goes into the training settings.
            var settings = TrainingPrepareSettingsData.CreateEvent(data.EventId, data.Route.Id);

            UIController.Instance.AppCommandDispatcher.Dispatch(new Backend.Training.Command.StartTrainingCommand(settings));
        }

        private static void ShowPasswordDialog(Action<string> submitAction)
        {
            var eventPasswordDialog = UIRect.Create<RacePasswordDialog>();

            // The dialog is hidden before the callback runs, so any follow-up work such as a
            // failure toast appears after it closes.
            eventPasswordDialog.SubmitPasswordAction = pwd =>
            {
                eventPasswordDialog.HideDialog();

                submitAction?.Invoke(pwd);
            };

            eventPasswordDialog.ShowDialog();
        }

        protected enum RegistrationResult
        {
            /// <summary>
            /// PasswordRequired is the zero value, so an uninitialised RegistrationResult reads as
            /// PasswordRequired.
            /// </summary>
            PasswordRequired = default,
            Error,
            Registered
        }
    }
}
