// The byte layout of the room messages is the stand-ins' own, since the program holds none of the room
// server's protocol: the room client and the room server stand-in (stubs/RoomServer) both use it.
// A packet is one RoomPacketType byte and the message in LiteNetLib's NetDataWriter encoding: a text
// is a presence bool and, when present, the string; a list is a ushort count and its items; enums
// are one byte. The join request travels as the connection request's data: room id and app id.
using System.Collections.Generic;
using LiteNetLib.Utils;

namespace MPCommon.Messages
{
    /// <summary>
    /// Each value travels as one byte. The values run 1 to 8 in declared order, from Joined 1 to
    /// SplitResultsRequest 8, so inserting or reordering members changes the bytes both sides
    /// exchange.
    /// </summary>
    public enum RoomPacketType : byte
    {
        /// <summary>Server to client: the client's peer id in the room (int).</summary>
        Joined = 1,
        /// <summary>Client to server: the client's own RiderInfoMessage.</summary>
        RiderInfo,
        RidersInfo,
        RidersRuntimeData,
        RidersInfoRequest,
        Kudos,
        SplitResults,
        /// <summary>Client to server: the split index (short) whose results the client asks for.</summary>
        SplitResultsRequest
    }

    /// <summary>
    /// Readers other than ReadJoinRequest expect the type byte to have been consumed already by
    /// ReadType. They then read fields in exactly the order the matching writer put them, so a
    /// writer and its reader must always be changed together.
    /// </summary>
    public static class RoomPacket
    {
        /// <summary>
        /// Unlike the other writers, this puts no type byte first. ReadJoinRequest must therefore
        /// read the two texts with nothing before them.
        /// </summary>
        public static NetDataWriter JoinRequest(RoomId roomId, string appId)
        {
            var w = new NetDataWriter();
            PutText(w, roomId.Value);
            PutText(w, appId);
            return w;
        }

        public static NetDataWriter Joined(int peerId) => Start(RoomPacketType.Joined, w => w.Put(peerId));

        public static NetDataWriter SplitResultsRequest(short index) => Start(RoomPacketType.SplitResultsRequest, w => w.Put(index));

        public static NetDataWriter Write(RiderInfoMessage msg) => Start(RoomPacketType.RiderInfo, w => PutRiderInfo(w, msg.Rider));

        public static NetDataWriter Write(RidersInfoMessage msg) => Start(RoomPacketType.RidersInfo, w => PutList(w, msg.Riders, PutRiderInfo));

        /// <summary>
        /// The reader takes these back as int, byte, int, three floats and a byte, in this order.
        /// The order written here and each property's width must stay in step with it.
        /// </summary>
        public static NetDataWriter Write(RidersRuntimeDataMessage msg) => Start(RoomPacketType.RidersRuntimeData, w => PutList(w, msg.RidersData, (w2, d) =>
        {
            w2.Put(d.Id);
            w2.Put((byte)d.Status);
            w2.Put(d.Time);
            w2.Put(d.Distance);
            w2.Put(d.Speed);
            w2.Put(d.Power);
            w2.Put(d.CadenceInner);
        }));

        public static NetDataWriter Write(RidersInfoRequestMessage msg) => Start(RoomPacketType.RidersInfoRequest, w => PutList(w, msg.RiderIds, (w2, id) => w2.Put(id)));

        public static NetDataWriter Write(KudosDataMessage msg) => Start(RoomPacketType.Kudos, w =>
        {
            w.Put(msg.SenderPeerId);
            w.Put(msg.ReceiverPeerId);
            w.Put((byte)msg.Type);
        });

        /// <summary>
        /// Layout: the short index, then a ushort count of entries, each an int peer id and a long
        /// time.
        /// </summary>
        public static NetDataWriter Write(SplitResultsMessage msg) => Start(RoomPacketType.SplitResults, w =>
        {
            w.Put(msg.Index);
            PutList(w, msg.Results, (w2, r) =>
            {
                w2.Put(r.PeerId);
                w2.Put(r.Time);
            });
        });

        /// <summary>
        /// Tuple elements are evaluated left to right, so the room id is read before the app id,
        /// matching the write order.
        /// </summary>
        public static (RoomId RoomId, string AppId) ReadJoinRequest(NetDataReader r) => (new RoomId(GetText(r)), GetText(r));

        /// <summary>
        /// The byte is cast as is, so a value such as 9 comes back as an unnamed RoomPacketType
        /// rather than an error.
        /// </summary>
        public static RoomPacketType ReadType(NetDataReader r) => (RoomPacketType)r.GetByte();

        public static RiderInfoMessage ReadRiderInfo(NetDataReader r) => new RiderInfoMessage { Rider = GetRiderInfo(r) };

        public static RidersInfoMessage ReadRidersInfo(NetDataReader r)
        {
            var msg = new RidersInfoMessage();
            GetList(r, msg.Riders, GetRiderInfo);
            return msg;
        }

        public static RidersRuntimeDataMessage ReadRidersRuntimeData(NetDataReader r)
        {
            var msg = new RidersRuntimeDataMessage();
            // Object initializer members are assigned in source order, so the reads happen in the
            // order listed, mirroring the writer.
            GetList(r, msg.RidersData, r2 => new RiderRuntimeData
            {
                Id = r2.GetInt(),
                Status = (RiderStatus)r2.GetByte(),
                Time = r2.GetInt(),
                Distance = r2.GetFloat(),
                Speed = r2.GetFloat(),
                Power = r2.GetFloat(),
                CadenceInner = r2.GetByte()
            });
            return msg;
        }

        public static RidersInfoRequestMessage ReadRidersInfoRequest(NetDataReader r)
        {
            var msg = new RidersInfoRequestMessage();
            GetList(r, msg.RiderIds, r2 => r2.GetInt());
            return msg;
        }

        public static KudosDataMessage ReadKudos(NetDataReader r) =>
            new KudosDataMessage { SenderPeerId = r.GetInt(), ReceiverPeerId = r.GetInt(), Type = (KudosType)r.GetByte() };

        public static SplitResultsMessage ReadSplitResults(NetDataReader r)
        {
            var msg = new SplitResultsMessage { Index = r.GetShort() };
            GetList(r, msg.Results, r2 => new SplitResult { PeerId = r2.GetInt(), Time = r2.GetLong() });
            return msg;
        }

        /// <summary>
        /// The type byte is written before the body so that ReadType can dispatch on it before
        /// anything else is read.
        /// </summary>
        private static NetDataWriter Start(RoomPacketType type, System.Action<NetDataWriter> body)
        {
            var w = new NetDataWriter();
            w.Put((byte)type);
            body(w);
            return w;
        }

        /// <summary>
        /// Field order here must mirror GetRiderInfo exactly. The color's channels are written R,
        /// G, B and read back as bytes.
        /// </summary>
        private static void PutRiderInfo(NetDataWriter w, RiderInfo i)
        {
            w.Put(i.Id);
            PutText(w, i.FirebaseUid);
            PutText(w, i.Username);
            PutText(w, i.Firstname);
            PutText(w, i.Lastname);
            PutText(w, i.AvatarUrl);
            PutText(w, i.CountryCode);
            PutText(w, i.Team);
            w.Put((byte)i.Gender);
            w.Put(i.Color.R);
            w.Put(i.Color.G);
            w.Put(i.Color.B);
            w.Put(i.Weight);
            w.Put(i.Ftp);
            w.Put(i.CareerLevelIndex);
            w.Put(i.RealityLevel);
            w.Put((byte)i.TrainerType);
            w.Put((byte)i.RideMode);
            w.Put((byte)i.BanReason);
            // The presence flag is written even when AvatarInfo is null. Only a true flag is
            // followed by the preset id and the parts list.
            w.Put(i.AvatarInfo != null);
            if (i.AvatarInfo == null) return;
            PutText(w, i.AvatarInfo.PresetId);
            PutList(w, i.AvatarInfo.Parts, (w2, p) =>
            {
                PutText(w2, p.Id);
                PutText(w2, p.Category);
                PutText(w2, p.Color);
            });
        }

        private static RiderInfo GetRiderInfo(NetDataReader r)
        {
            // As in the runtime data reader, the initializer reads fields in listed order,
            // matching PutRiderInfo up to and including the ban reason.
            var i = new RiderInfo
            {
                Id = r.GetInt(),
                FirebaseUid = GetText(r),
                Username = GetText(r),
                Firstname = GetText(r),
                Lastname = GetText(r),
                AvatarUrl = GetText(r),
                CountryCode = GetText(r),
                Team = GetText(r),
                Gender = (RiderGender)r.GetByte(),
                Color = new MPColor(r.GetByte(), r.GetByte(), r.GetByte()),
                Weight = r.GetFloat(),
                Ftp = r.GetFloat(),
                CareerLevelIndex = r.GetByte(),
                RealityLevel = r.GetByte(),
                TrainerType = (TrainerType)r.GetByte(),
                RideMode = (MpRideMode)r.GetByte(),
                BanReason = (MpBanReason)r.GetByte()
            };
            // With a false flag, AvatarInfo is left unset and nothing more is read for this rider.
            if (!r.GetBool()) return i;
            i.AvatarInfo = new AvatarInfo { PresetId = GetText(r) };
            GetList(r, i.AvatarInfo.Parts, r2 => new AvatarPartInfo { Id = GetText(r2), Category = GetText(r2), Color = GetText(r2) });
            return i;
        }

        /// <summary>
        /// A null text costs one false byte. Otherwise a true flag precedes the string, so a null
        /// text reads back as null.
        /// </summary>
        private static void PutText(NetDataWriter w, string text)
        {
            w.Put(text != null);
            if (text != null) w.Put(text);
        }

        private static string GetText(NetDataReader r) => r.GetBool() ? r.GetString() : null;

        /// <summary>
        /// The count is written as a ushort, which holds 0 to 65535 items, followed by each item
        /// through the given writer.
        /// </summary>
        private static void PutList<T>(NetDataWriter w, List<T> items, System.Action<NetDataWriter, T> put)
        {
            w.Put((ushort)items.Count);
            foreach (var item in items) put(w, item);
        }

        private static void GetList<T>(NetDataReader r, List<T> items, System.Func<NetDataReader, T> get)
        {
            // Appends to the list it is given rather than replacing it; a count of 0 adds nothing.
            for (int n = r.GetUShort(); n > 0; n--) items.Add(get(r));
        }
    }
}
