/*
 * Connects the app's local state to the CompApp over a SignalR hub. Events from the app state
 * provider (state changes, ride data and actions) are turned into JSON and sent only while
 * ComAppOnline holds. After each connect the incoming "ConnectionState", "CompAppAction" and
 * "CompAppStateUpdate" handlers are registered and a handshake is sent. A keep-alive scheduler,
 * run only from DoRefreshAsync, sends "KeepAlive" while the hub is connected. State updates pass
 * through a queue so that they are sent one after another.
 */
using Sydenor.Backend.Network.SignalR.AppState;
using Sydenor.Backend.Network.SignalR.AppState.Models;
using Sydenor.Backend.Network.SignalR.AppState.Models.Action;
using Sydenor.Backend.Network.SignalR.AppState.Models.Training;
using Sydenor.Backend.Network.SignalR.Hubs.ServerEvent;
using Sydenor.Backend.Network.SignalR.Hubs.CompApp.Messages;
using Sydenor.Backend.Utils;
using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;
using Caliburn.Micro;
using PeldaRia.Utils.Threading;
using Sydenor.Backend.Network.SignalR.Hubs.CompApp.Models;
using Sydenor.PeldaRia.ThirdParty.SystemTextJson;

namespace Sydenor.Backend.Network.SignalR.Hubs.CompApp
{
  public class CompAppHub : BaseSignalRHub
  {
    private const int KeepAliveIntervalSeconds = 60;

    /// <summary>
    /// Holds app states waiting to be sent. It is cleared when the hub connects and when the
    /// CompApp reports Disconnected, so stale states are not replayed later.
    /// </summary>
    private readonly ConcurrentQueue<IAppState> appChangeStateQueue = new();
    private readonly SchedulePolicyAsync keepAliveScheduler;
    private readonly ISignalRAppStateProvider appStateProvider;
    private readonly string appVersion;

    /// <summary>
    /// Sent in the Protocol field of every handshake.
    /// </summary>
    public int ProtocolVersion => 3;
    public CompAppState CompAppConnectionState { get; private set; }
    /// <summary>
    /// True only when the hub link is up and the CompApp's last ConnectionState said Connected.
    /// State, ride and action messages check this, but the handshake and KeepAlive only check
    /// HubConnected.
    /// </summary>
    public bool ComAppOnline => HubConnected && CompAppConnectionState == CompAppState.Connected;

    public CompAppHub(ISignalRProvider signalRProvider, ISignalRAppStateProvider appStateProvider, IEventAggregator messenger, string appVersion)
      : base(signalRProvider, messenger)
    {
      this.appVersion = appVersion;
      this.appStateProvider = appStateProvider;
      // These subscriptions are removed in DoDisposeManaged; a handler added here must also be
      // removed there, or the provider keeps referencing the hub.
      this.appStateProvider.RideDataChanged += OnRideChanged;
      this.appStateProvider.AppStateChanged += OnAppStateChanged;
      this.appStateProvider.SendActionEvent += OnSendAction;

      // The returned value reports success or failure to the scheduler; exceptions are logged and
      // not rethrown.
      keepAliveScheduler = SchedulePolicyFactory.ClockSchedulePolicyAsync(KeepAliveIntervalSeconds,
        async tick =>
        {
          try
          {
            if (HubConnected)
            {
              await SendData("KeepAlive");
            }

            return ScheduledActionResultFactory.Successful;
          }
          catch (Exception e)
          {
            Log.Warn(e, EnhanceLog("KeepAlive failed"));
            return ScheduledActionResultFactory.Failed;
          }
        });
      // Starts idle; OnHubConnectionStateChanged arms it once the hub connects.
      keepAliveScheduler.ScheduleNotRun();
    }

    private async Task SendActionAsync(SendActionType type, ISendActionData data)
    {
      if (!ComAppOnline)
      {
        return;
      }

      try
      {
        // A null payload is sent as an empty string, not as JSON null.
        var jsonData = data == null ? string.Empty : JsonUtils.ToJSON(data);
        await SendData("SendAction", type, jsonData);
      }
      catch (Exception e)
      {
        Log.Warn(e, EnhanceLog("Failed to send SignalR message with SendAction data"));
      }
    }

    protected override void OnSignalRReconnected()
    {
      // Not awaited; CompHandshakeAsync catches and logs all of its own errors.
      CompHandshakeAsync().ConfigureAwait(false);
    }

    protected override void OnHubConnectionStateChanged()
    {
      if (HubConnected)
      {
        // The first KeepAlive goes out 60 seconds after connecting, and states queued before the
        // link came up are dropped.
        keepAliveScheduler.ScheduleNextRun(KeepAliveIntervalSeconds);
        appChangeStateQueue.Clear();
      }
      else
      {
        keepAliveScheduler.ScheduleNotRun();

        // Losing the hub also means losing the CompApp, so listeners get Disconnected with empty
        // device info.
        PushConnectionMessage(CompAppState.Disconnected, null);
      }

      messenger?.PublishOnCurrentThread(new CompAppHubConnectionChangeStateMessage(HubConnectionState));
    }

    protected override async Task<bool> ConnectInternalAsync()
    {
      // A connection that is already up or in progress counts as success, so repeated calls don't
      // start a second connect.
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
        DisconnectedByNetwork = false;
        // Handlers are registered before the handshake so that a ConnectionState sent in reply has
        // a handler. A successful connect then cancels any pending reconnect.
        RegisterIncomingMessages();
        await CompHandshakeAsync().ConfigureAwait(false);
        ReconnectScheduler.ScheduleNotRun();
        Log.Info(EnhanceLog("Connected"));
        return true;
      }
      catch (Exception e)
      {
        Log.Warn(e, EnhanceLog("Connect error"));
        // Listeners get the provider's current state together with the error text.
        messenger?.PublishOnCurrentThread(new CompAppHubConnectionChangeStateMessage(SignalRProvider.State, e.Message));

        ReconnectScheduler.ScheduleNextRun(2);
        return false;
      }
    }

    protected override void RegisterIncomingMessages()
    {
      // ConnectionState sets CompAppConnectionState, which decides whether outgoing state, ride
      // and action traffic is sent.
      SignalRProvider.On<ConnectionStateData>("ConnectionState",
        (data =>
        {
          SetCompAppConnectionState(data);

          if (Debug)
          {
            Log.Debug(EnhanceLog("Incoming message, Name:{Name}, Data:{Data}"), "ConnectionState", data?.Status);
          }
        }));
      // The action is parsed by CompAppIncomingDataFactory and then filtered by ProcessMessage
      // against the ride state. Parse or processing errors are logged and not rethrown.
      SignalRProvider.On<string, string>("CompAppAction", (action, data) =>
      {
        if (Debug)
        {
          Log.Debug(EnhanceLog("Incoming message, Name:{Name}, Action:{Action}, Data:{Data}"), "CompAppAction", action, data);
        }

        try
        {
          var messaage = CompAppIncomingDataFactory.CreateMessage(action, data);
          ProcessMessage(messaage);
        }
        catch (Exception e)
        {
          Log.Warn(e, EnhanceLog("Unable to process incoming message, Name:{Name}, Action:{Action}, Data:{Data}"), "CompAppAction", action, data);
        }
      });
      SignalRProvider.On<string>("CompAppStateUpdate", (appState) =>
      {
        // The state string is forwarded to the messenger as received, without parsing.
        messenger?.PublishOnCurrentThread(new CompAppStateUpdateMessage(appState));

        if (Debug)
        {
          Log.Debug(EnhanceLog("Incoming message, Name:{Name}, Data:{Data}"), "CompAppStateUpdate", appState);
        }
      });
    }

    protected override void DoDisposeManaged()
    {
      appStateProvider.AppStateChanged -= OnAppStateChanged;
      appStateProvider.RideDataChanged -= OnRideChanged;
      appStateProvider.SendActionEvent -= OnSendAction;

      base.DoDisposeManaged();
    }

    private async Task CompStateUpdateAsync(IAppState appState)
    {
      if (!ComAppOnline)
      {
        return;
      }

      try
      {
        // A null state is sent as an empty string.
        var data = appState == null ? string.Empty : JsonUtils.ToJSON(appState);
        await SendData("StateUpdate", data);
      }
      catch (Exception e)
      {
        Log.Warn(e, EnhanceLog("Failed to send SignalR message with application state update"));
      }
    }

    private void SetCompAppConnectionState(ConnectionStateData data)
    {
      // Status that arrives while the hub is down is ignored.
      if (!HubConnected)
      {
        return;
      }

      // Must be set before the switch, because OnAppStateChanged below checks ComAppOnline, which
      // reads this value.
      CompAppConnectionState = data.Status;

      switch (data.Status)
      {
        case CompAppState.Connected:
          // On Connected, the current app state is queued for sending right away, before listeners
          // are told.
          OnAppStateChanged(appStateProvider, new AppStateEventArgs(appStateProvider.AppState));
          PushConnectionMessage(CompAppState.Connected, data.DeviceInfo);
          break;
        case CompAppState.Disconnected:
          PushConnectionMessage(CompAppState.Disconnected, null);
          appChangeStateQueue.Clear();
          break;
      }
    }

    /// <summary>
    /// Sends device name, app version and ProtocolVersion as one JSON string. Errors are logged and
    /// swallowed, so callers never see a failed handshake.
    /// </summary>
    private async Task CompHandshakeAsync()
    {
      try
      {
        if (Debug)
        {
          Log.Debug(EnhanceLog("Try to send handshake for: Device:{Device}, Version:{Version}, Protocol:{Protocol}"), appStateProvider.DeviceName, appVersion, ProtocolVersion);
        }

        var data = new CompAppHandshakeData()
        {
          DeviceName = appStateProvider.DeviceName,
          Version = appVersion,
          Protocol = ProtocolVersion,
        };
        await SendData("Handshake", JsonUtils.ToJSON(data));

        if (Debug)
        {
          Log.Debug(EnhanceLog("Handshake has been sent successfully"));
        }
      }
      catch (Exception e)
      {
        Log.Warn(e, EnhanceLog("Handshake failed, cause: {Message}"), e.Message);
      }
    }

    /// <summary>
    /// Has no ComAppOnline check of its own; OnRideChanged does that check before calling it.
    /// </summary>
    private async Task RideDataUpdateAsync(AppTrainingData rideData)
    {
      try
      {
        var data = rideData == null ? string.Empty : JsonUtils.ToJSON(rideData);
        await SendData("RideData", data);
      }
      catch (Exception e)
      {
        Log.Warn(e, EnhanceLog("Failed to send SignalR message with ride data update to CompApp."));
      }
    }

    private void OnAppStateChanged(object sender, AppStateEventArgs appState)
    {
      // Sometimes could happens that the message is sent before the CompAppState is In sync.
      // This makes comp app confused. Therefore we check it again in there.
      if (!ComAppOnline)
      {
        return;
      }
      appChangeStateQueue.Enqueue(appState.AppState);

      ProcessAppChangeStateQueue().AsyncCall(); // Ensures the sequence of incoming calls.
    }

    /// <summary>
    /// Loops until the queue is empty, sending each dequeued state in FIFO order. A failed
    /// TryDequeue, when another running drain took the item, just loops back to the count check.
    /// </summary>
    private async Task ProcessAppChangeStateQueue()
    {
      while (true)
      {
        if (appChangeStateQueue == null || appChangeStateQueue.Count == 0)
        {
          break;
        }

        if (appChangeStateQueue.TryDequeue(out var state))
        {
          await CompStateUpdateAsync(state);
        }
      }
    }

    private void OnRideChanged(object sender, RideDataEventArgs rideData)
    {
      // Sometimes could happens that the message is sent before the CompAppState is In sync.
      // This makes comp app confused. Therefore we check it again in there.
      if (!ComAppOnline)
      {
        return;
      }

      // Not awaited; RideDataUpdateAsync catches and logs its own send errors.
      RideDataUpdateAsync(rideData.RideData).AsyncCall();
    }

    private void OnSendAction(object sender, SendActionEventArgs sendAction)
    {
      // Sometimes could happens that the message is sent before the CompAppState is In sync.
      // This makes comp app confused. Therefore we check it again in there.
      if (!ComAppOnline)
      {
        return;
      }

      // Discarded task; SendActionAsync catches and logs its own errors.
      _ = SendActionAsync(sendAction.Type, sendAction.Data);
    }

    /// <summary>
    /// Returns without sending when the hub is down. The debug log joins the arguments with
    /// string.Concat, so ("SendAction", type, json) logs the type name followed directly by the
    /// JSON.
    /// </summary>
    private async Task SendData(string method, params object[] data)
    {
      if (!HubConnected)
      {
        return;
      }

      await SignalRProvider.SendAsync(method, data);
      if (Debug)
      {
        Log.Debug(EnhanceLog("SendData Method:{Method}, Data:{Data}"), method, string.Concat(data));
      }
    }

    private void PushConnectionMessage(CompAppState action, CompAppDeviceInfoData data)
    {
      // Null device info becomes an empty object, so subscribers never receive null.
      data ??= new CompAppDeviceInfoData();
      messenger?.PublishOnCurrentThread(new CompAppConnectionMessage(action, data));
    }

    /// <summary>
    /// Goes through OnAppStateChanged, so the state is queued like any other change and is dropped
    /// when the CompApp is offline.
    /// </summary>
    private void ForceSendAppState()
    {
      // Force to publish state for sure which is recognized by comapp.
      OnAppStateChanged(appStateProvider, new AppStateEventArgs(appStateProvider.AppState));
    }

    /// <summary>
    /// A start is passed on only while no ride runs, the other commands only during a ride; otherwise
    /// the current state is re-sent and the command logged and dropped.
    /// </summary>
    internal void ProcessMessage(CompAppActionMessage message)
    {
      // The state is read when the message arrives. For example, a StartWorkout while the state is
      // Ride re-sends the current state and is logged as a duplicate start. Any state other than
      // Ride also rejects the non-start actions.
      if (message.Action.IsStartTrainingSessionAction())
      {
        if (appStateProvider.AppState.State == AppStateType.NoRide)
        { 
          messenger?.PublishOnCurrentThread(message);
        }
        else
        {
          ForceSendAppState();
          Log.Warn(EnhanceLog("Duplicity start of {Action} from CompApp when current app state is in ride"), message.Action);
        }
      }
      else
      {
        // The other actions (pause, laps, power, summary, ...) act on the ride, so they are valid in the Ride state.
        if (!message.Action.IsStartTrainingSessionAction() && appStateProvider.AppState.State == AppStateType.Ride)
        {
          messenger?.PublishOnCurrentThread(message);
        }
        else
        {
          ForceSendAppState();
          Log.Warn(EnhanceLog("The incoming action message can not be processed because app state do not allow to process this message. State [{State}], action message type [{Action}]"), appStateProvider.AppState.State, message.Action);
        }
      }
    }

    protected override async Task DoRefreshAsync(CancellationToken ct)
    {
      // KeepAlive is only sent from here; if refresh stops being called, no KeepAlive goes out.
      await keepAliveScheduler.RunIfScheduled(ct);
    }
  }
}
