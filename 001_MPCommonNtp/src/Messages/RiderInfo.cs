namespace MPCommon.Messages
{
    /// <summary>
    /// Who a rider is, as other riders of the room see them.
    /// </summary>
    public class RiderInfo
    {
        /// <summary>The rider's peer id in the room, as in RiderRuntimeData.Id.</summary>
        public int Id { get; set; }
        public string FirebaseUid { get; set; }
        public string Username { get; set; }
        public string Firstname { get; set; }
        public string Lastname { get; set; }
        public string AvatarUrl { get; set; }
        public string CountryCode { get; set; }
        public string Team { get; set; }
        public RiderGender Gender { get; set; }
        public MPColor Color { get; set; }
        public float Weight { get; set; }
        public float Ftp { get; set; }
        /// <summary>255: no career level.</summary>
        public byte CareerLevelIndex { get; set; } = 255;
        /// <summary>Percent: 100 is full reality.</summary>
        public byte RealityLevel { get; set; }
        public TrainerType TrainerType { get; set; }
        public MpRideMode RideMode { get; set; }
        public MpBanReason BanReason { get; set; }
        public AvatarInfo AvatarInfo { get; set; }
        public bool IsBanned => BanReason != MpBanReason.None;
    }

    /// <summary>
    /// A rider's avatar as sent to the room: the preset it started from and one part per category.
    /// </summary>
    public class AvatarInfo
    {
        public string PresetId { get; set; }
        public System.Collections.Generic.List<AvatarPartInfo> Parts { get; set; } = new System.Collections.Generic.List<AvatarPartInfo>();
    }

    public class AvatarPartInfo
    {
        public string Id { get; set; }
        public string Category { get; set; }
        public string Color { get; set; }
    }

    /// <summary>
    /// Where a rider is and how they ride, sent many times a second.
    /// </summary>
    public class RiderRuntimeData
    {
        /// <summary>The rider's peer id in the room.</summary>
        public int Id { get; set; }
        public RiderStatus Status { get; set; }
        /// <summary>Milliseconds: the event time, or the finish time once finished.</summary>
        public int Time { get; set; }
        public float Distance { get; set; }
        public float Speed { get; set; }
        public float Power { get; set; }
        /// <summary>Revolutions per minute in a byte; 255 marks no reading.</summary>
        public byte CadenceInner { get; set; } = 255;

        public float Cadence
        {
            get => CadenceInner == 255 ? float.NaN : CadenceInner;
            set => CadenceInner = float.IsNaN(value) ? (byte)255 : (byte)System.Math.Clamp(System.Math.Round(value), 0, 254);
        }
    }

    /// <summary>
    /// A rider's time at a split.
    /// </summary>
    public class SplitResult
    {
        public int PeerId { get; set; }
        /// <summary>Milliseconds.</summary>
        public long Time { get; set; }
    }

    public readonly struct MPColor
    {
        public MPColor(byte r, byte g, byte b)
        {
            R = r;
            G = g;
            B = b;
        }

        public byte R { get; }
        public byte G { get; }
        public byte B { get; }
    }

    /// <summary>
    /// The multiplayer room a session rides in; default while unset.
    /// </summary>
    public readonly struct RoomId
    {
        public RoomId(string value)
        {
            Value = value;
        }

        public string Value { get; }

        public override string ToString() => Value;
    }

    /// <summary>
    /// How often runtime data of the riders is exchanged.
    /// </summary>
    public class NetworkRuntimeDataUpdatePeriod
    {
        public NetworkRuntimeDataUpdatePeriod(System.TimeSpan period)
        {
            Period = period;
        }

        public System.TimeSpan Period { get; }
    }

    /// <summary>
    /// A part of the client that turns room messages into the app's riders.
    /// </summary>
    public interface IDataAdapter
    {
    }
}
