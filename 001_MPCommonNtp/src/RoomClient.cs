using System;
using LiteNetLib;
using MPCommon.Messages;
using MPCommon.Model;

namespace MPCommon
{
    /// <summary>
    /// The room client: joins a room of the room server over LiteNetLib and carries the room
    /// messages (layout in RoomPacket) between the server and the app's workers. Update polls the
    /// network on the caller's thread, hands what arrived to the workers and, once per update period,
    /// sends what the workers fill: the rider's runtime data, a split result, a split results request.
    /// Infos, kudos and splits go reliably; runtime data goes sequenced, a late packet being dropped.
    /// </summary>
    public class RoomClient : IDisposable
    {
        private readonly NetManager netManager;
        private readonly IRouteClientWorker routeWorker;
        private readonly IOnlineRaceClientWorker raceWorker;
        private readonly TimeSpan updatePeriod;
        private NetPeer server;
        private DateTime lastUpdateSent = DateTime.MinValue;

        public RoomClient(IRouteClientWorker routeWorker, IOnlineRaceClientWorker raceWorker, NetworkRuntimeDataUpdatePeriod updatePeriod)
        {
            this.routeWorker = routeWorker;
            this.raceWorker = raceWorker;
            this.updatePeriod = updatePeriod.Period;
            var listener = new EventBasedNetListener();
            listener.NetworkReceiveEvent += (peer, reader, channel, method) => Receive(reader);
            listener.NetworkLatencyUpdateEvent += (peer, latency) =>
            {
                Latency = latency;
                routeWorker.UpdateLatency(latency);
            };
            listener.PeerDisconnectedEvent += (peer, info) =>
            {
                State = ConnectionStateType.Disconnected;
                DisconnectedReason = info.Reason switch
                {
                    DisconnectReason.DisconnectPeerCalled => DisconnectedReasonType.ClientSentDisconnectPackage,
                    DisconnectReason.RemoteConnectionClose => DisconnectedReasonType.EndGameServerSide,
                    DisconnectReason.Timeout => DisconnectedReasonType.NetworkFailed,
                    DisconnectReason.ConnectionFailed or DisconnectReason.HostUnreachable or DisconnectReason.NetworkUnreachable => DisconnectedReasonType.NetworkError,
                    _ => DisconnectedReasonType.GenericError
                };
            };
            netManager = new NetManager(listener) { AutoRecycle = true };
        }

        public ConnectionStateType State { get; private set; } = ConnectionStateType.Disconnected;

        public DisconnectedReasonType DisconnectedReason { get; private set; }

        /// <summary>The client's peer id in the room; -1 until joined.</summary>
        public int PeerId { get; private set; } = -1;

        /// <summary>Milliseconds, as LiteNetLib measures it.</summary>
        public int Latency { get; private set; }

        /// <summary>
        /// Connects to the room server at endpoint ("host:port") and asks to join the room; the client
        /// is Connected once the server has given it its peer id.
        /// </summary>
        public void Connect(string endpoint, RoomId roomId, string appId)
        {
            var colon = endpoint.LastIndexOf(':');
            netManager.Start();
            server = netManager.Connect(endpoint.Substring(0, colon), int.Parse(endpoint.Substring(colon + 1)), RoomPacket.JoinRequest(roomId, appId));
            State = ConnectionStateType.Connecting;
        }

        public void Update()
        {
            netManager.PollEvents();
            if (State != ConnectionStateType.Connected || DateTime.UtcNow - lastUpdateSent < updatePeriod) return;
            lastUpdateSent = DateTime.UtcNow;

            var runtimeData = new RidersRuntimeDataMessage();
            routeWorker.FillRidersRuntimeData(runtimeData);
            if (runtimeData.RidersData.Count > 0) server.Send(RoomPacket.Write(runtimeData), DeliveryMethod.Sequenced);
            var splits = new SplitResultsMessage();
            raceWorker.FillSplitResults(splits);
            if (splits.Results.Count > 0) server.Send(RoomPacket.Write(splits), DeliveryMethod.ReliableOrdered);
            var splitIndex = raceWorker.RequestSplitResults();
            if (splitIndex >= 0) server.Send(RoomPacket.SplitResultsRequest(splitIndex), DeliveryMethod.ReliableOrdered);
        }

        /// <summary>False while not connected: nothing is sent then.</summary>
        public bool Send(RiderInfoMessage msg) => Send(RoomPacket.Write(msg));

        /// <summary>False while not connected: nothing is sent then.</summary>
        public bool Send(KudosDataMessage msg) => Send(RoomPacket.Write(msg));

        private bool Send(LiteNetLib.Utils.NetDataWriter packet)
        {
            if (State != ConnectionStateType.Connected) return false;
            server.Send(packet, DeliveryMethod.ReliableOrdered);
            return true;
        }

        private void Receive(NetPacketReader reader)
        {
            var infoRequest = new RidersInfoRequestMessage();
            switch (RoomPacket.ReadType(reader))
            {
                case RoomPacketType.Joined:
                    PeerId = reader.GetInt();
                    State = ConnectionStateType.Connected;
                    var info = new RiderInfoMessage();
                    routeWorker.FillRiderInfo(info);
                    if (info.Rider != null) Send(info);
                    break;
                case RoomPacketType.RidersInfo:
                    routeWorker.UpdateRidersInfo(RoomPacket.ReadRidersInfo(reader));
                    break;
                case RoomPacketType.RidersRuntimeData:
                    routeWorker.UpdateRidersRuntimeData(RoomPacket.ReadRidersRuntimeData(reader), infoRequest);
                    break;
                case RoomPacketType.Kudos:
                    routeWorker.ReceiveKudos(RoomPacket.ReadKudos(reader));
                    break;
                case RoomPacketType.SplitResults:
                    raceWorker.UpdateSplitResults(RoomPacket.ReadSplitResults(reader), infoRequest);
                    break;
            }

            if (infoRequest.RiderIds.Count > 0) Send(RoomPacket.Write(infoRequest));
        }

        /// <summary>
        /// Leaves the room: the server tells the others that the rider is gone.
        /// </summary>
        public void Dispose()
        {
            netManager.Stop(true);
            State = ConnectionStateType.Disconnected;
            DisconnectedReason = DisconnectedReasonType.ClientSentDisconnectPackage;
        }
    }
}
