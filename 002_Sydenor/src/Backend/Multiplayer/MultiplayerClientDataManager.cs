/*
 * Routes incoming multiplayer server messages to a set of data adapters and fills outgoing
 * messages from the main rider's state. Most public events are forwarded straight to the adapter
 * that raises them. The constructor wires adapter-to-adapter handlers, so a rider being added or
 * disconnected, the main rider's init, or a last split finishing in one adapter is passed on to
 * another. The shared state is the client's own peer id, which separates the main rider's entries
 * from other riders in runtime and split messages, plus the last latency and a limitation flag
 * that makes incoming rider, runtime and kudos updates be dropped. Dispose detaches the wired
 * handlers, then disposes the adapters.
 */
using System;
using System.Collections.Generic;
using MPCommon;
using MPCommon.Messages;
using PeldaRia.Logging;
using NLog;
using Sydenor.Backend.Kudos;
using Sydenor.Backend.Multiplayer.DataAdapter;
using Sydenor.Backend.Multiplayer.Metrics;
using Sydenor.Backend.Settings;
using Sydenor.Backend.Training.Riders;

namespace Sydenor.Backend.Multiplayer
{
    public class MultiplayerClientDataManager : IMultiplayerClientDataManager, IOnlineRaceClientWorker,
        IRouteClientWorker, IPeerToFirebaseMapper, IDisposable
    {
        private readonly IRiderInfoDataAdapter riderInfoDataAdapter;
        private readonly IRuntimeDataAdapter runtimeDataAdapter;
        private readonly IMainRiderDataAdapter mainRiderDataAdapter;
        private readonly ISplitsDataAdapter splitsDataAdapter;
        private readonly IKudosDataAdapter kudosDataAdapter;
        private readonly IMultiplayerMetricsManager multiplayerMetricsManager;
        private readonly IRiderInfoRequestCounter riderInfoRequestCounter;
        private readonly IMultiplayerServerTimeProcessor multiplayerServerTimeProcessor;

        /// <summary>
        /// Peer id assigned to this client. It holds -1 until SetClientPeerId is called. Runtime
        /// entry ids, split peer ids and peer-to-uid lookups are compared against it to recognise
        /// the main rider.
        /// </summary>
        private int clientPeerId;
        /// <summary>
        /// Latest latency, never negative. It is subtracted from the countdown derived in
        /// UpdateRidersRuntimeData before that countdown reaches the server time processor.
        /// </summary>
        private int clientLatency;
        /// <summary>
        /// Starts at DateTime.MinValue, so the first RemoveInactiveUsers call always passes the
        /// five-second throttle.
        /// </summary>
        private DateTime lastDisconnectCheck;
        private static readonly ILogger Log = SydenorLogger.GetLogger();

        /// <summary>
        /// Handlers added here are stored on the rider info adapter itself; this class only relays
        /// the subscription.
        /// </summary>
        public event Action<NetRider> RiderUpdated
        {
            add => riderInfoDataAdapter.RiderUpdated += value;
            remove => riderInfoDataAdapter.RiderUpdated -= value;
        }

        public event Action<int, NetRider> RiderAdded
        {
            add => riderInfoDataAdapter.RiderAdded += value;
            remove => riderInfoDataAdapter.RiderAdded -= value;
        }

        public event Action<NetRider> RiderRemoved
        {
            add => riderInfoDataAdapter.RiderRemoved += value;
            remove => riderInfoDataAdapter.RiderRemoved -= value;
        }

        public event Action<NetRider> RiderConnected
        {
            add => runtimeDataAdapter.RiderConnected += value;
            remove => runtimeDataAdapter.RiderConnected -= value;
        }

        public event Action<NetRider> RiderDisconnected
        {
            add => runtimeDataAdapter.RiderDisconnected += value;
            remove => runtimeDataAdapter.RiderDisconnected -= value;
        }

        public event Action<KudosReceivedMessage> KudosReceived
        {
            add => kudosDataAdapter.KudosReceived += value;
            remove => kudosDataAdapter.KudosReceived -= value;
        }

        /// <summary>
        /// Raised by this class itself, and only when a runtime message yielded a countdown value
        /// (see UpdateRidersRuntimeData).
        /// </summary>
        public event Action RuntimeDataUpdated;

        public event Action<int, List<ArApp.Bff.Model.Response.UserSplitResultContractData>> SplitDataChanged
        {
            add => splitsDataAdapter.SplitDataChanged += value;
            remove => splitsDataAdapter.SplitDataChanged -= value;
        }

        /// <summary>
        /// Arguments are the banned rider's FirebaseUid, username, and whether that rider is this
        /// client's main rider.
        /// </summary>
        public event Action<string, string, bool> UserBanned;

        public MultiplayerClientDataManager(Model.MultiplayerClientType clientType, RoomId roomId,
            ConnectionLimitationStatus status, IRiderInfoDataAdapter riderInfoDataAdapter,
            IRuntimeDataAdapter runtimeDataAdapter, IMainRiderDataAdapter mainRiderDataAdapter,
            ISplitsDataAdapter splitsDataAdapter, IKudosDataAdapter kudosDataAdapter,
            IMultiplayerMetricsManager multiplayerMetricsManager,
            IRiderInfoRequestCounter riderInfoRequestCounter,
            IMultiplayerServerTimeProcessor multiplayerServerTimeProcessor)
        {
            ClientType = clientType;
            this.riderInfoDataAdapter = riderInfoDataAdapter;
            this.runtimeDataAdapter = runtimeDataAdapter;
            this.mainRiderDataAdapter = mainRiderDataAdapter;
            this.splitsDataAdapter = splitsDataAdapter;
            this.kudosDataAdapter = kudosDataAdapter;
            this.multiplayerMetricsManager = multiplayerMetricsManager;
            this.riderInfoRequestCounter = riderInfoRequestCounter;
            this.multiplayerServerTimeProcessor = multiplayerServerTimeProcessor;
            RoomId = roomId;
            ConnectionLimitation = status;
            // -1 marks the peer id as not yet assigned.
            clientPeerId = -1;

            // Cross-adapter wiring; Dispose removes exactly these four handlers.
            riderInfoDataAdapter.RiderAdded += RiderInfoDataAdapterOnRiderAdded;
            splitsDataAdapter.LastSplitFinished += SplitsDataAdapterOnLastSplitFinished;
            runtimeDataAdapter.RiderDisconnected += RuntimeDataAdapterOnRiderDisconnected;
            mainRiderDataAdapter.MainRiderInit += MainRiderDataAdapterOnMainRiderInit;
        }

        private void MainRiderDataAdapterOnMainRiderInit(IMultiplayerRider mainRider)
        {
            splitsDataAdapter.OnMainRiderInit(mainRider);
        }

        private void RuntimeDataAdapterOnRiderDisconnected(NetRider netRider)
        {
            riderInfoDataAdapter.OnRiderDisconnected(netRider);
        }

        private static bool DebugLog => Log.IsDebugEnabled && AppConfig.DebugMpCommon;

        private void SplitsDataAdapterOnLastSplitFinished(SplitResult splitResult)
        {
            mainRiderDataAdapter.SetLastSplitFinished(splitResult);
        }

        private void RiderInfoDataAdapterOnRiderAdded(int peerId, NetRider newRider)
        {
            // A newly added rider gets runtime state first and split state second.
            runtimeDataAdapter.OnRiderAdded(peerId, newRider);
            splitsDataAdapter.OnRiderAdded(peerId, newRider);
        }

        /// <summary>
        /// Удаляем неактивных пользователей; проверка не чаще раза в 5s
        /// </summary>
        public bool RemoveInactiveUsers()
        {
            // A negative diff means the clock moved backwards; it triggers a check rather than
            // blocking checks until the clock catches up. Example: last check at 10:00:00, call at
            // 10:00:03 gives diff 3 and returns false; a call at 10:00:06 gives diff 6, resets the
            // timestamp and returns the adapter's result.
            var diff = DateTime.UtcNow.Subtract(lastDisconnectCheck).TotalSeconds;
            if (diff < 0 || diff > 5)
            {
                lastDisconnectCheck = DateTime.UtcNow;
                return riderInfoDataAdapter.RemoveInactiveUsers();
            }

            return false;
        }

        public void FillRiderInfo(RiderInfoMessage msg)
        {
            msg.Rider = mainRiderDataAdapter.GetMainRiderInfo();
            if (DebugLog)
                Log.Debug("Rider info filled");
        }

        public void FillRidersRuntimeData(RidersRuntimeDataMessage msg)
        {
            var rider = mainRiderDataAdapter.GetMainRiderRuntimeData();
            if (rider != null)
                msg.RidersData.Add(rider);

            if (DebugLog)
                Log.Debug("Rider runtime data filled");
        }

        public void UpdateRidersInfo(RidersInfoMessage msg)
        {
            // While net riders are hidden, the whole message is ignored, including ban notices for
            // the main rider.
            if (ConnectionLimitation.HasFlag(ConnectionLimitationStatus.LimitNetRidersRuntimeData))
                return;
            foreach (var riderInfo in msg.Riders)
            {
                // The main rider's own entry is never stored among net riders; only its ban reason
                // is taken from it.
                var isUpdatedMainRider = mainRiderDataAdapter.IsMainRider(riderInfo.FirebaseUid);
                if (isUpdatedMainRider == false)
                {
                    riderInfoDataAdapter.AddOrUpdateRiderInfo(riderInfo);
                }
                else
                {
                    mainRiderDataAdapter.UpdateBannedReason(riderInfo.BanReason);
                }

                // Raised for banned riders whether or not they are the main rider, after the
                // rider's data has been stored.
                if (riderInfo.IsBanned)
                {
                    UserBanned?.Invoke(riderInfo.FirebaseUid, riderInfo.Username, isUpdatedMainRider);
                }
            }

            if (DebugLog)
                Log.Debug("Rider info updated for riders: {RidersCount}", msg.Riders.Count);
        }

        public void UpdateRidersRuntimeData(RidersRuntimeDataMessage msg, RidersInfoRequestMessage infoRequestMsg)
        {
            if (ConnectionLimitation.HasFlag(ConnectionLimitationStatus.LimitNetRidersRuntimeData))
                return;
            // Countdown to start, derived from the negated Time of an entry. For RaceWatch and
            // GroupRideWatch clients the first entry sets it. For every client type the main
            // rider's entry sets it, overriding the watch value. Other client types get no value
            // unless their own entry is present.
            int? millisecondsToStart = null;
            foreach (var riderRuntimeData in msg.RidersData)
            {
                if (!millisecondsToStart.HasValue)
                {
                    switch (ClientType)
                    {
                        case Model.MultiplayerClientType.RaceWatch:
                        case Model.MultiplayerClientType.GroupRideWatch:
                            millisecondsToStart = -riderRuntimeData.Time;
                            break;
                    }
                }

                // Example: Time -12000 gives a countdown of 12000; with latency 150 that becomes
                // 11850 and is forwarded. Time 5000 gives -5150, so only RuntimeDataUpdated is
                // raised.
                if (riderRuntimeData.Id == clientPeerId)
                {
                    mainRiderDataAdapter.UpdateDistance(riderRuntimeData);
                    millisecondsToStart = -riderRuntimeData.Time;
                }
                else
                {
                    // GetRider may return null for a peer whose info has not arrived yet; the
                    // runtime adapter still receives the entry with that null rider.
                    var netRider = riderInfoDataAdapter.GetRider(riderRuntimeData.Id);
                    runtimeDataAdapter.UpdateRidersRuntimeData(netRider, riderRuntimeData);

                    // Info is requested only for unknown riders that are not disconnected, and
                    // only when the counter allows another request for that id.
                    if (netRider == null && riderRuntimeData.Status != RiderStatus.Disconnected &&
                        riderInfoRequestCounter.CanRequestRiderInfo(riderRuntimeData.Id))
                        infoRequestMsg.AddRiderId(riderRuntimeData.Id);
                }
            }

            if (DebugLog)
                Log.Debug("Riders runtimedata updated for riders: {RidersCount}", msg.RidersData.Count);

            // Metrics are polled once per processed runtime message, with the current net rider
            // count.
            multiplayerMetricsManager.PollRuntimeData(riderInfoDataAdapter.RidersCount);

            // No value means no qualifying entry was found, so neither the event nor the server
            // time update happens.
            if (millisecondsToStart.HasValue)
            {
                millisecondsToStart = millisecondsToStart - clientLatency;
                OnRuntimeDataUpdated(millisecondsToStart);
            }
        }

        public void ReceiveKudos(KudosDataMessage msg)
        {
            if (ConnectionLimitation.HasFlag(ConnectionLimitationStatus.LimitNetRidersRuntimeData))
                return;
            // This manager is passed along with the message; it provides the peer id to
            // FirebaseUid lookups below.
            kudosDataAdapter.ReceiveKudos(msg, this);
            if (DebugLog)
                Log.Debug("Kudos received");
        }

        public void UpdateLatency(int latency)
        {
            // Negative latencies are clamped to 0, so the countdown can only be shortened by
            // latency.
            clientLatency = latency < 0 ? 0 : latency;
        }

        public ConnectionLimitationStatus ConnectionLimitation { get; private set; }

        public void HideNetRiders(bool hide)
        {
            if (hide)
            {
                // Hiding sets the limitation flag and force-removes every known net rider.
                ConnectionLimitation |= ConnectionLimitationStatus.LimitNetRidersRuntimeData;
                riderInfoDataAdapter.ForceRemoveAll();
            }
            else
            {
                // Unhiding only clears the flag; riders reappear as new info and runtime messages
                // are processed.
                ConnectionLimitation &= ~ConnectionLimitationStatus.LimitNetRidersRuntimeData;
            }
        }

        public bool IsMainRiderInit => mainRiderDataAdapter.IsInitsDone;

        public bool IsMainRiderBanned => mainRiderDataAdapter.IsMainRiderBanned;

        public RoomId RoomId { get; }

        public string GetFirebaseUidByPeerId(int peerId)
        {
            // The main rider is resolved locally; other peers come from the adapter, and an
            // unknown peer yields null.
            return clientPeerId == peerId ? MainRiderFirebaseUid : riderInfoDataAdapter.GetRider(peerId)?.FirebaseUid;
        }

        public bool TryGetFirebaseUidByPeerId(int peerId, out string firebaseUid)
        {
            if (clientPeerId == peerId)
            {
                firebaseUid = MainRiderFirebaseUid;
                return true;
            }

            return riderInfoDataAdapter.TryGetFirebaseUidByPeerId(peerId, out firebaseUid);
        }

        public string MainRiderFirebaseUid => mainRiderDataAdapter.MainRiderFirebaseUid;

        public Model.MultiplayerClientType ClientType { get; }

        public void SetClientPeerId(int peerId)
        {
            clientPeerId = peerId;
        }

        public void UpdateSplitResults(SplitResultsMessage msg, RidersInfoRequestMessage infoRequestMsg)
        {
            // Logs at debug level on every call, unlike the DebugLog-gated messages elsewhere.
            Log.Debug(
                "Update split results [Index: {Index}, SplitsCounts: {SplitsCounts}]",
                msg.Index,
                msg.Results?.Count ?? 0);

            // An empty or missing result list returns before FinishUpdateSplit, so the split table
            // is not refreshed.
            if (msg.Results == null || msg.Results.Count == 0)
                return;

            foreach (var splitResult in msg.Results)
            {
                // The main rider's split is stored with its rider info; the continue skips the
                // unknown-rider request logic.
                if (splitResult.PeerId == clientPeerId)
                {
                    splitsDataAdapter.UpdateMainRiderSplit(
                        msg.Index,
                        splitResult,
                        mainRiderDataAdapter.GetMainRiderInfo());
                    continue;
                }

                var netRider = riderInfoDataAdapter.GetRider(splitResult.PeerId);
                splitsDataAdapter.UpdateSplits(netRider, msg.Index, splitResult);
                // Unlike runtime data, split entries request info for unknown peers without
                // checking rider status.
                if (netRider == null && riderInfoRequestCounter.CanRequestRiderInfo(splitResult.PeerId))
                    infoRequestMsg.AddRiderId(splitResult.PeerId);
            }

            //триггерим обновление таблицы сплитов
            splitsDataAdapter.FinishUpdateSplit(msg.Index);
            if (DebugLog)
                Log.Debug(
                    "Split result updated for index: {SplitIndex}, results: {ResultsCount}",
                    msg.Index,
                    msg.Results?.Count ?? 0);
        }

        public void RequestSplitResults(short splitIndex)
        {
            // The main rider's current distance goes with the requested split index.
            splitsDataAdapter.RequestSplitResults(splitIndex, mainRiderDataAdapter.GetMainRiderDistance());
        }

        public void SetSplitResult(short index, TimeSpan time)
        {
            // Local split times are dropped until the main rider has finished initialising.
            if (mainRiderDataAdapter.IsInitsDone)
            {
                splitsDataAdapter.SetSplitResult(index, clientPeerId, time);
            }
        }

        public int NetRidersCount => riderInfoDataAdapter.RidersCount;

        public TimeSpan FinishPacketTimeStamp => mainRiderDataAdapter.FinishPacketTimeStamp;

        public bool IsFinishStatusConfirmed => mainRiderDataAdapter.IsFinishStatusConfirmed;

        public bool HasData => riderInfoDataAdapter.HasData || runtimeDataAdapter.HasData;

        /// <summary>
        /// Returns the split index the adapter currently wants requested; this overload takes no
        /// index, unlike the one above.
        /// </summary>
        public short RequestSplitResults()
        {
            return splitsDataAdapter.GetRequestSplitResults();
        }

        public void FillSplitResults(SplitResultsMessage msg)
        {
            // When the adapter has nothing to send, the message is left unchanged.
            var sr = splitsDataAdapter.GetSplitResultToSend();
            if (sr != null)
            {
                msg.Index = sr.SplitIndex;
                msg.Results.Add(sr.Split);
                if (DebugLog)
                    Log.Debug("Split result sent index: {SplitIndex}", sr.SplitIndex);
            }
        }

        private void OnRuntimeDataUpdated(int? millisecondsToStart)
        {
            RuntimeDataUpdated?.Invoke();
            // A null countdown compares as false here, so only non-negative countdowns reach the
            // server time processor.
            if (millisecondsToStart >= 0)
                multiplayerServerTimeProcessor.UpdateServerTimeToStart(millisecondsToStart.Value);
        }

        public void Dispose()
        {
            // Handlers are detached before the adapters are disposed, so disposal cannot route
            // events through this manager.
            riderInfoDataAdapter.RiderAdded -= RiderInfoDataAdapterOnRiderAdded;
            splitsDataAdapter.LastSplitFinished -= SplitsDataAdapterOnLastSplitFinished;
            runtimeDataAdapter.RiderDisconnected -= RuntimeDataAdapterOnRiderDisconnected;
            mainRiderDataAdapter.MainRiderInit -= MainRiderDataAdapterOnMainRiderInit;

            // Each adapter is disposed here; the request counter is disposed only if it implements
            // IDisposable.
            riderInfoDataAdapter.Dispose();
            runtimeDataAdapter.Dispose();
            mainRiderDataAdapter.Dispose();
            splitsDataAdapter.Dispose();
            kudosDataAdapter.Dispose();
            (riderInfoRequestCounter as IDisposable)?.Dispose();
        }
    }
}
