/*
 * Runs one multiplayer session. The constructor builds a RoomClient over the given client data
 * manager and connects at once, and the owner must then call Update regularly to drive the
 * connection. Update detects state changes and logs them, gives the peer id to the data manager on
 * connect, feeds the session monitor and raises ClientConnectionStateChanged; after that it
 * records latency and prunes inactive riders. The static builders choose the room: event sessions
 * use the event id, its start time and server time, while free rides use the route id. Dispose
 * closes the connection first and then the data manager.
 */
using System;
using Caliburn.Micro;
using MPCommon;
using MPCommon.Loggers;
using MPCommon.Messages;
using MPCommon.Model;
using Sydenor.Backend.Event.Model;
using Sydenor.Backend.Logging.Metrics;
using Sydenor.Backend.Multiplayer;
using Sydenor.Backend.Multiplayer.Model;
using Sydenor.Backend.Network.Monitoring;
using Sydenor.Backend.Route.Detail;
using Sydenor.Backend.Utils.DateTimeHelper;
using NLog;
using PeldaRia.Logging;

namespace Sydenor.Backend.Network
{
    /// <summary>
    /// One multiplayer session: the room connection and the client data manager that turns room
    /// messages into net riders. A watch controller only receives; the ride controllers derive from it.
    /// </summary>
    public class NetworkControllerWatch : IDisposable
    {
        /// <summary>
        /// Used by both the RoomClient and the data manager builder, so both work on the same 500
        /// ms period.
        /// </summary>
        protected static readonly NetworkRuntimeDataUpdatePeriod RuntimeDataUpdatePeriod = new NetworkRuntimeDataUpdatePeriod(TimeSpan.FromMilliseconds(500));

        private static readonly ILogger Log = SydenorLogger.GetLogger();

        private readonly RoomClient connection;
        private readonly MpSessionMonitor sessionMonitor = new MpSessionMonitor();
        protected readonly NetworkControllerSetting settings;
        protected readonly IMpLogger mpLogger;
        /// <summary>
        /// Starts as Disconnected, so the first Update that sees any other state raises a change,
        /// while a client that stays disconnected raises none.
        /// </summary>
        private ConnectionStateType lastState = ConnectionStateType.Disconnected;

        protected NetworkControllerWatch(IMultiplayerClientDataManager multiplayerClientDataManager, NetworkControllerSetting settings, IMpLogger mpLogger = null)
        {
            MultiplayerClientDataManager = multiplayerClientDataManager;
            this.settings = settings;
            this.mpLogger = mpLogger;
            connection = new RoomClient(multiplayerClientDataManager, multiplayerClientDataManager, RuntimeDataUpdatePeriod);
            // Connecting starts inside the constructor; state changes become visible to
            // subscribers only when Update runs.
            connection.Connect(settings.MpEndPointUrl, multiplayerClientDataManager.RoomId, settings.MpClientAppId);
        }

        public event Action<ConnectionStateChangeEventArgs> ClientConnectionStateChanged;

        public IMultiplayerClientDataManager MultiplayerClientDataManager { get; }

        public ConnectionStateType ConnectionState => connection.State;

        /// <summary>
        /// Only the race ride and race watch types count as a race.
        /// </summary>
        public bool IsRace => MultiplayerClientDataManager.ClientType is MultiplayerClientType.RaceRide or MultiplayerClientType.RaceWatch;

        public bool DataReceived => MultiplayerClientDataManager.HasData;

        public int ClientLatency => connection.Latency;

        public IMpSessionMonitor MpSessionMonitor => sessionMonitor;

        public virtual void Update()
        {
            connection.Update();
            if (connection.State != lastState)
            {
                lastState = connection.State;
                // A disconnect reason is attached only to the Disconnected state; every other
                // state carries None.
                var state = new ConnectionStateChangeEventArgs(lastState, lastState == ConnectionStateType.Disconnected ? connection.DisconnectedReason : DisconnectedReasonType.None);
                Log.Info("Multiplayer room {RoomId}: {State} as peer {PeerId} {Reason}", MultiplayerClientDataManager.RoomId, lastState, connection.PeerId, state.DisconnectedReason);
                if (lastState == ConnectionStateType.Connected)
                    MultiplayerClientDataManager.SetClientPeerId(connection.PeerId);
                // The monitor is fed before subscribers run, so handlers read counts that already
                // include this change.
                sessionMonitor.OnStateChanged(state);
                ClientConnectionStateChanged?.Invoke(state);
            }

            if (lastState == ConnectionStateType.Connected)
                sessionMonitor.OnLatency(ClientLatency);

            // Runs on every Update, whatever the connection state.
            MultiplayerClientDataManager.RemoveInactiveUsers();
        }

        /// <summary>
        /// Throws when the kudos cannot be sent because there is no room connection.
        /// </summary>
        public void SendKudos(KudosType type)
        {
            if (!connection.Send(new KudosDataMessage { Type = type }))
                throw new InvalidOperationException("Not connected to a multiplayer room");
        }

        /// <summary>
        /// Lets derived ride controllers send rider info; the result is the connection's send
        /// result, which callers must check themselves.
        /// </summary>
        protected bool Send(RiderInfoMessage message) => connection.Send(message);

        public virtual void Dispose()
        {
            // The connection is disposed before the data manager it reports into.
            connection.Dispose();
            MultiplayerClientDataManager.Dispose();
        }

        /// <summary>
        /// Shared setup for all sessions: room, settings, update period, messenger, metrics and the
        /// connection limitation from the settings.
        /// </summary>
        private static MultiplayerClientDataManagerBuilder Builder(MultiplayerClientType type, RoomId roomId, NetworkControllerSetting settings, IEventAggregator messenger, IMetricManager metricManager)
            => new MultiplayerClientDataManagerBuilder(type).WithRoomId(roomId).WithSettings(settings).WithUpdatePeriod(RuntimeDataUpdatePeriod)
                .WithMessenger(messenger).WithMetricManager(metricManager).WithConnectionLimitationStatus(settings.ConnectionLimitation);

        protected static MultiplayerClientDataManagerBuilder RideBuilder(MultiplayerClientType type, NetworkControllerSetting settings, IEventAggregator messenger, IMetricManager metricManager)
            => Builder(type, new RoomId(settings.RouteId.ToString()), settings, messenger, metricManager);

        protected static MultiplayerClientDataManagerBuilder EventBuilder(MultiplayerClientType type, EventDetail eventData, IServerDateTimeProvider serverTimeSync, NetworkControllerSetting settings, IEventAggregator messenger, IMetricManager metricManager)
            => Builder(type, new RoomId(eventData.Id), settings, messenger, metricManager).WithDateTimeProvider(serverTimeSync).WithEventStartUtc(eventData.StartTimeUtc);

        public static NetworkControllerWatch CreateNetworkWatchControllerForGroupRide(IServerDateTimeProvider serverTimeSync, EventDetail eventData, NetworkControllerSetting settings,
            IEventAggregator messenger, IMetricManager metricManager, string clientFirebaseUid)
            => new NetworkControllerWatch(EventBuilder(MultiplayerClientType.GroupRideWatch, eventData, serverTimeSync, settings, messenger, metricManager)
                .WithClientFirebaseUid(clientFirebaseUid).Build(), settings);

        public static NetworkControllerWatch CreateNetworkWatchControllerForRace(IServerDateTimeProvider serverTimeSync, EventDetail eventData, RouteSplitData[] splits,
            NetworkControllerSetting settings, IEventAggregator messenger, IMetricManager metricManager)
            => new NetworkControllerWatch(EventBuilder(MultiplayerClientType.RaceWatch, eventData, serverTimeSync, settings, messenger, metricManager)
                .WithSplits(splits).Build(), settings);

        public static NetworkControllerWatch CreateNetworkWatchControllerForRide(NetworkControllerSetting settings, IEventAggregator messenger, IMetricManager metricManager, string clientFirebaseUid)
            => new NetworkControllerWatch(RideBuilder(MultiplayerClientType.RideWatch, settings, messenger, metricManager)
                .WithClientFirebaseUid(clientFirebaseUid).Build(), settings);
    }
}
