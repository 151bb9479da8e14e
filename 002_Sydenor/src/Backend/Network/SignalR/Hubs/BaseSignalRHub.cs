/*
 * Keeps one SignalR hub connection, reached through an ISignalRProvider, connected across network
 * changes, app pause and resume, and failures, and leaves message registration and state reporting
 * to subclasses. Public ConnectAsync and DisconnectAsync, and the private reconnect, each go
 * through their own OnlyOneTask wrapper around the matching internal method. A clock scheduler
 * built with a 30-second period calls ReconnectScheduledFunction. It is armed after connect
 * failures, provider errors and unpause checks, disarmed after a successful connect or on pause,
 * and run from RefreshAsync. The shared DisconnectedByNetwork flag decides whether a provider
 * error or a network-up message should bring the connection back.
 */
using Caliburn.Micro;
using NLog;
using PeldaRia.Logging;
using PeldaRia.UI.Util;
using PeldaRia.Utils.Threading;
using System;
using System.Threading.Tasks;
using System.Threading;
using Sydenor.Backend.Network.SignalR.SignalRProvider;
using Sydenor.Backend.NetworkChecking;
using Sydenor.Backend.NetworkChecking.Model;
using Sydenor.Backend.Refreshing;
using Sydenor.Backend.Settings;
using Sydenor.Backend.Utils;

namespace Sydenor.Backend.Network.SignalR.Hubs
{
    public abstract class BaseSignalRHub : EventAggregatorSubscriber, IHandle<NetworkStatusChangedMessage>, IRefreshable
    {
        #region Constants

        /// <summary>
        /// Period in seconds handed to the clock scheduler that calls ReconnectScheduledFunction.
        /// </summary>
        private const int ReconnectAttemptRepeatSeconds = 30;

        /// <summary>
        /// Short delay in seconds used with ScheduleNextRun after an unpause check, a failed
        /// connect or a failed reconnect, so the connection state is looked at again soon.
        /// </summary>
        protected const int CheckReconnectAfterUnpauseSeconds = 2;

        /// <summary>
        /// Filled with the hub class name, the provider state and the message, for example
        /// "[Hub:ServerEventHub, HubState: Connected] - Connected".
        /// </summary>
        private const string LogFormat = "[Hub:{0}, HubState: {1}] - {2}";

        #endregion

        #region PrivateVariables

        private readonly OnlyOneTask<bool> connectingTask;

        private readonly OnlyOneTask<bool> disconnectingTask;

        private readonly OnlyOneTask<bool> reconnectingTask;

        private readonly CancellationTokenSource internalCts = new CancellationTokenSource();

        #endregion

        #region ProtectedProperties

        protected SignalRStateType HubConnectionState => SignalRProvider.State;

        protected bool HubConnected => HubConnectionState == SignalRStateType.Connected;

        /// <summary>
        /// Authenticating, Negotiating, Reconnecting and Redirected count as connecting; Initial,
        /// Closed and CloseInitiated count as neither connected nor connecting.
        /// </summary>
        protected bool HubConnecting
        {
            get
            {
                var stateType = HubConnectionState;
                return stateType == SignalRStateType.Authenticating ||
                       stateType == SignalRStateType.Negotiating ||
                       stateType == SignalRStateType.Reconnecting ||
                       stateType == SignalRStateType.Redirected;
            }
        }

        /// <summary>
        /// True means the last disconnect came from a network-status message. It starts true so
        /// that the first network-up message connects the hub, and both internal connect and
        /// internal disconnect reset it to false.
        /// </summary>
        protected bool DisconnectedByNetwork { get; set; } = true;

        #endregion

        #region PrivateProperty

        private string HubName => GetType().Name;

        #endregion

        #region PublicProperties

        protected ISignalRProvider SignalRProvider { get; }

        protected SchedulePolicyAsync ReconnectScheduler { get; }

        /// <summary>
        /// Debug logging needs both the app setting and the NLog debug level to be on.
        /// </summary>
        protected static bool Debug => AppConfig.DebugSignalR && Log.IsDebugEnabled;

        protected static ILogger Log { get; } = SydenorLogger.GetLogger();

        #endregion

        #region Constructore

        /// <summary>
        /// Subscribes to the provider events for the hub's lifetime; they are removed in
        /// DoDisposeManaged. The scheduler is created disarmed, so no retry runs until something
        /// asks for one.
        /// </summary>
        protected BaseSignalRHub(ISignalRProvider signalRProvider, IEventAggregator messenger) : base(messenger, true)
        {
            SignalRProvider = signalRProvider;

            signalRProvider.OnError += OnSignalRError;
            signalRProvider.OnReconnected += OnSignalRReconnected;
            signalRProvider.OnConnectionStateChange += OnHubConnectionStateChanged;

            connectingTask = new OnlyOneTask<bool>(ConnectInternalAsync);
            disconnectingTask = new OnlyOneTask<bool>(DisconnectInternalAsync);
            reconnectingTask = new OnlyOneTask<bool>(ReconnectInternalAsync);

            ReconnectScheduler =
                SchedulePolicyFactory.ClockSchedulePolicyAsync(ReconnectAttemptRepeatSeconds,
                    ReconnectScheduledFunction);
            ReconnectScheduler.ScheduleNotRun();
        }

        #endregion

        #region PublicMethods

        public Task<bool> ConnectAsync()
        {
            return connectingTask.GetOrInvokeAsync();
        }

        public Task<bool> DisconnectAsync()
        {
            return disconnectingTask.GetOrInvokeAsync();
        }

        /// <summary>
        /// Acts only on TV and mobile platforms. Pausing disarms retries and disconnects; resuming
        /// reconnects unless the connection is still up, connecting or closing, in which case a
        /// check is scheduled in two seconds. The method is async void, so every failure is caught
        /// here and turned into a scheduled retry.
        /// </summary>
        public async void OnApplicationPause(bool isPaused)
        {
            if (!Platform.IsTvOs && !Platform.IsMobile)
            {
                return;
            }
            
            if (Debug)
            {
                Log.Debug(EnhanceLog($"Paused/Unpaused handling started for isPaused:{isPaused}"));
            }
            
            try
            {
                if (isPaused)
                {
                    ReconnectScheduler.ScheduleNotRun();
                    await DisconnectAsync();
                }
                else
                {
                    // Reconnecting would first disconnect a connection that is live, connecting or
                    // already closing, so the scheduler looks again later instead.
                    if (HubConnectionState == SignalRStateType.CloseInitiated || HubConnected || HubConnecting)
                    {
                        if (Debug)
                        {
                            Log.Debug(EnhanceLog("Unpaused handling: still CONNECTED or CONNECTING or close connection in progress, check status later"));
                        }
                        ReconnectScheduler.ScheduleNextRun(CheckReconnectAfterUnpauseSeconds);
                    }
                    else
                    {
                        if (Debug)
                        {
                            Log.Debug(EnhanceLog("Unpaused handling: Try to reconnect"));
                        }

                        if (await ReconnectAsync())
                        {
                            Log.Info(EnhanceLog("Unpaused handling: Reconnect success"));
                        }
                        else
                        {
                            Log.Warn(EnhanceLog("Unpaused handling: Reconnect fail"));
                            ReconnectScheduler.ScheduleNextRun(CheckReconnectAfterUnpauseSeconds);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Warn(ex, EnhanceLog($"Paused/Unpaused handling finished by ERROR for isPaused: {isPaused}"));
                ReconnectScheduler.ScheduleNextRun(CheckReconnectAfterUnpauseSeconds);
            }
        }

        #endregion

        #region AbstractMethods

        protected abstract void RegisterIncomingMessages();

        protected abstract void OnHubConnectionStateChanged();

        #endregion

        #region ProtectedMethods

        protected string EnhanceLog(string message)
        {
            return string.Format(LogFormat, HubName, HubConnectionState, message);
        }

        /// <summary>
        /// Returns true without doing anything when the hub is already connected or connecting.
        /// Handlers are registered after each successful connect because SignalRBestHttp builds a
        /// new HubConnection on every connect. Failures are logged rather than thrown, and they arm
        /// a retry in two seconds.
        /// </summary>
        protected virtual async Task<bool> ConnectInternalAsync()
        {
            if (HubConnected || HubConnecting)
            {
                return true;
            }

            if (Debug)
            {
                Log.Debug(EnhanceLog("Try to connect"));
            }

            try
            {
                await SignalRProvider.ConnectAsync().ConfigureAwait(false);
                // A successful connect clears the network flag, so later provider errors arm the
                // scheduler again.
                DisconnectedByNetwork = false;
                RegisterIncomingMessages();
                ReconnectScheduler.ScheduleNotRun();
                Log.Info(EnhanceLog("Connected"));
                return true;
            }
            catch (Exception ex)
            {
                Log.Warn(ex, EnhanceLog("Connect error"));
                ReconnectScheduler.ScheduleNextRun(CheckReconnectAfterUnpauseSeconds);
            }

            return false;
        }
        
        /// <summary>
        /// Clears the network flag before closing, so an explicit disconnect is not remembered as
        /// network loss; exceptions are logged and reported as false.
        /// </summary>
        private async Task<bool> DisconnectInternalAsync()
        {
            if (Debug)
            {
                Log.Debug(EnhanceLog("Try to disconnect"));
            }
            
            try
            {
                DisconnectedByNetwork = false;
                await SignalRProvider.DisconnectAsync().ConfigureAwait(false);
                Log.Info(EnhanceLog("Disconnected"));
                return true;
            }
            catch (Exception ex)
            {
                Log.Warn(ex, EnhanceLog("disconnect error"));
            }

            return false;
        }

        /// <summary>
        /// Retries are armed only when the hub was not taken down by the network. While the network
        /// is down, the network-up message in Handle does the reconnect.
        /// </summary>
        private void OnSignalRError(string errMsg)
        {
            if (!DisconnectedByNetwork)
            {
                ReconnectScheduler.ScheduleNextRun(-1);
            }
            Log.Warn(EnhanceLog("Error " + errMsg));
        }

        protected virtual void OnSignalRReconnected()
        {
        }

        /// <summary>
        /// Hook run by RefreshAsync after any pending reconnect work; the token is cancelled when
        /// the hub is disposed.
        /// </summary>
        protected virtual Task DoRefreshAsync(CancellationToken ct)
        {
            return Task.CompletedTask;
        }

        /// <summary>
        /// Starts the disconnect without waiting for it, then unhooks the provider events and
        /// cancels the token handed to refresh work.
        /// </summary>
        protected override void DoDisposeManaged()
        {
            //Disconnect to offline mode isn't catastrophic
            DisconnectAsync().AsyncCall();

            SignalRProvider.OnError -= OnSignalRError;
            SignalRProvider.OnReconnected -= OnSignalRReconnected;
            SignalRProvider.OnConnectionStateChange -= OnHubConnectionStateChanged;

            internalCts.Cancel();
            internalCts.Dispose();

            base.DoDisposeManaged();
        }

        #endregion

        #region PrivateMethods

        private Task<bool> ReconnectAsync()
        {
            return reconnectingTask.GetOrInvokeAsync();
        }

        /// <summary>
        /// Disconnects first and then connects, and returns the connect result. A failed disconnect
        /// does not stop the connect, because DisconnectAsync reports failure as false instead of
        /// throwing.
        /// </summary>
        private async Task<bool> ReconnectInternalAsync()
        {
            if (Debug)
            {
                Log.Debug(EnhanceLog("Try to reconnect"));
            }
            
            await DisconnectAsync();
            var result = await ConnectAsync();
            Log.Info(EnhanceLog("Reconnected"));
            return result;
        }

        /// <summary>
        /// Scheduler callback. A successful connect stops the scheduler; a failure returns Failed
        /// and leaves the next run to the scheduler.
        /// </summary>
        private async Task<ScheduledActionResult> ReconnectScheduledFunction(CancellationToken token)
        { 
            if (Debug)
            {
                Log.Debug(EnhanceLog($"Reconnecting handler"));
            }

            if (await ConnectAsync())
            {
                Log.Info(EnhanceLog($"Reconnecting success"));
                return ScheduledActionResultFactory.SuccessfulStopScheduler;
            }
            
            Log.Warn(EnhanceLog("Reconnecting failed"));
            return ScheduledActionResultFactory.Failed;
        }
        #endregion

        #region IHandler

        /// <summary>
        /// Any status other than Connected disconnects. Connected reconnects only when the hub is
        /// down and was taken down by the network, so an explicit DisconnectAsync or an app pause,
        /// which both clear the flag, is not undone.
        /// </summary>
        void IHandle<NetworkStatusChangedMessage>.Handle(NetworkStatusChangedMessage message)
        {
            if (Debug)
            {
                Log.Debug(EnhanceLog("Network status change"));
            }
            if (message.Status.Status != NetworkCheckingStatusType.Connected)
            {
                DisconnectAsync().AsyncCall();
                // Set after starting the disconnect, because DisconnectInternalAsync resets the
                // flag to false itself.
                DisconnectedByNetwork = true;
                return;
            }

            if (!HubConnected && !HubConnecting && DisconnectedByNetwork)
            {
                ConnectAsync().AsyncCall();
            }
        }

        #endregion

        #region IRefreshable

        /// <summary>
        /// Disposed is checked again after the await because the hub can be disposed while a
        /// scheduled reconnect runs, and internalCts is cancelled and disposed along with it.
        /// </summary>
        async Task IRefreshable.RefreshAsync()
        {
            if (Disposed)
            {
                return;
            }

            await ReconnectScheduler.RunIfScheduled(internalCts.Token);

            if (Disposed)
            {
                return;
            }

            await DoRefreshAsync(internalCts.Token);
        }

        #endregion
    }
}
