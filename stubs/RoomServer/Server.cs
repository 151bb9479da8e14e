// Stand-in for the multiplayer room server, a game's server that is not part of the program and is
// not rebuilt. It keeps rooms by the room id a client joins with, gives each client a peer id, and
// relays each rider's info, runtime data, kudos and split results to the others in the room; it
// answers info and split results requests and tells the others when a rider leaves or times out.
// The byte layout is MPCommon.Messages.RoomPacket's, which is the stand-ins' own, since the program
// holds none of the real server's protocol.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using LiteNetLib;
using LiteNetLib.Utils;
using MPCommon.Messages;

namespace RoomServer
{
    public class Server : IDisposable
    {
        private class Room
        {
            public string Id;
            public readonly List<Member> Members = new List<Member>();
            /// <summary>Split index, then peer id: the time in milliseconds.</summary>
            public readonly Dictionary<short, Dictionary<int, long>> Splits = new Dictionary<short, Dictionary<int, long>>();
        }

        private class Member
        {
            public int PeerId;
            public Room Room;
            public NetPeer Peer;
            public RiderInfo Info;
        }

        private readonly NetManager netManager;
        private readonly Dictionary<string, Room> rooms = new Dictionary<string, Room>();
        private readonly TextWriter output;
        private int lastPeerId;

        /// <summary>
        /// Events run on LiteNetLib's own thread, one at a time, so the rooms need no lock.
        /// </summary>
        public Server(TextWriter output)
        {
            this.output = output;
            var listener = new EventBasedNetListener();
            listener.ConnectionRequestEvent += Join;
            listener.NetworkReceiveEvent += (peer, reader, channel, method) => Receive((Member)peer.Tag, reader);
            listener.PeerDisconnectedEvent += Leave;
            netManager = new NetManager(listener) { UnsyncedEvents = true, AutoRecycle = true };
        }

        public int Port => netManager.LocalPort;

        public void Start(int port) => netManager.Start(IPAddress.Loopback, IPAddress.IPv6Loopback, port);

        private void Join(ConnectionRequest request)
        {
            var (roomId, appId) = RoomPacket.ReadJoinRequest(request.Data);
            if (!rooms.TryGetValue(roomId.Value, out var room))
                rooms[roomId.Value] = room = new Room { Id = roomId.Value };
            var member = new Member { PeerId = ++lastPeerId, Room = room };
            member.Peer = request.Accept();
            member.Peer.Tag = member;
            room.Members.Add(member);
            member.Peer.Send(RoomPacket.Joined(member.PeerId), DeliveryMethod.ReliableOrdered);
            output.WriteLine($"join room {room.Id}: peer {member.PeerId} from {request.RemoteEndPoint} ({appId})");
        }

        private void Receive(Member from, NetPacketReader reader)
        {
            var room = from.Room;
            switch (RoomPacket.ReadType(reader))
            {
                case RoomPacketType.RiderInfo:
                    from.Info = RoomPacket.ReadRiderInfo(reader).Rider;
                    from.Info.Id = from.PeerId;
                    var info = new RidersInfoMessage();
                    info.Riders.Add(from.Info);
                    SendToOthers(from, RoomPacket.Write(info));
                    break;
                case RoomPacketType.RidersRuntimeData:
                    var data = RoomPacket.ReadRidersRuntimeData(reader);
                    data.RidersData.ForEach(d => d.Id = from.PeerId);
                    var packet = RoomPacket.Write(data);
                    room.Members.ForEach(m => m.Peer.Send(packet, DeliveryMethod.Sequenced));
                    break;
                case RoomPacketType.RidersInfoRequest:
                    var ids = RoomPacket.ReadRidersInfoRequest(reader).RiderIds;
                    var answer = new RidersInfoMessage();
                    answer.Riders.AddRange(room.Members.Where(m => m.Info != null && ids.Contains(m.PeerId)).Select(m => m.Info));
                    if (answer.Riders.Count > 0) from.Peer.Send(RoomPacket.Write(answer), DeliveryMethod.ReliableOrdered);
                    break;
                case RoomPacketType.Kudos:
                    var kudos = RoomPacket.ReadKudos(reader);
                    kudos.SenderPeerId = from.PeerId;
                    SendToOthers(from, RoomPacket.Write(kudos));
                    output.WriteLine($"kudos room {room.Id}: peer {from.PeerId} ({from.Info?.Username}) sends {kudos.Type}");
                    break;
                case RoomPacketType.SplitResults:
                    var results = RoomPacket.ReadSplitResults(reader);
                    if (!room.Splits.TryGetValue(results.Index, out var split))
                        room.Splits[results.Index] = split = new Dictionary<int, long>();
                    results.Results.ForEach(r => split[from.PeerId] = r.Time);
                    var splitPacket = SplitResults(room, results.Index);
                    room.Members.ForEach(m => m.Peer.Send(splitPacket, DeliveryMethod.ReliableOrdered));
                    break;
                case RoomPacketType.SplitResultsRequest:
                    from.Peer.Send(SplitResults(room, reader.GetShort()), DeliveryMethod.ReliableOrdered);
                    break;
            }
        }

        private static NetDataWriter SplitResults(Room room, short index)
        {
            var msg = new SplitResultsMessage { Index = index };
            if (room.Splits.TryGetValue(index, out var split))
                msg.Results.AddRange(split.Select(s => new SplitResult { PeerId = s.Key, Time = s.Value }));
            return RoomPacket.Write(msg);
        }

        private static void SendToOthers(Member from, NetDataWriter packet)
        {
            foreach (var m in from.Room.Members.Where(m => m != from))
                m.Peer.Send(packet, DeliveryMethod.ReliableOrdered);
        }

        private void Leave(NetPeer peer, DisconnectInfo info)
        {
            if (peer.Tag is not Member member) return;
            var room = member.Room;
            room.Members.Remove(member);
            if (room.Members.Count == 0) rooms.Remove(room.Id);
            var gone = new RidersRuntimeDataMessage();
            gone.RidersData.Add(new RiderRuntimeData { Id = member.PeerId, Status = RiderStatus.Disconnected });
            var packet = RoomPacket.Write(gone);
            room.Members.ForEach(m => m.Peer.Send(packet, DeliveryMethod.ReliableOrdered));
            output.WriteLine($"leave room {room.Id}: peer {member.PeerId} ({member.Info?.Username}, {info.Reason})");
        }

        public void Dispose() => netManager.Stop();
    }
}
