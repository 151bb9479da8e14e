using System;

namespace MPCommon.Messages
{
    /// <summary>
    /// What a multiplayer connection leaves out.
    /// </summary>
    [Flags]
    public enum ConnectionLimitationStatus
    {
        None = 0,
        /// <summary>Data of other riders is not received.</summary>
        Incomming = 1,
        /// <summary>Data of the rider is not sent.</summary>
        Outgoing = 2,
        /// <summary>Runtime data of other riders is not taken.</summary>
        LimitNetRidersRuntimeData = 4,
        /// <summary>Other riders are not shown.</summary>
        NoNetRiders = 8,
        /// <summary>The client chose to limit itself.</summary>
        Client = 16,
        /// <summary>No connection is made.</summary>
        Connected = 32,
        /// <summary>The state is not known yet.</summary>
        Unknown = 64,
        Partial = Incomming | LimitNetRidersRuntimeData,
        All = Incomming | Outgoing | LimitNetRidersRuntimeData | NoNetRiders | Connected
    }

    public enum KudosType
    {
        Kudos,
        Nice,
        Heart,
        Flame,
        Bike,
        GoAhead,
        FollowMe,
        TakePull,
        NetRideSignal,
        NetRideResponse,
        NetRideLeading
    }

    public enum MpRideMode
    {
        Unknown,
        Free,
        Ride,
        Workout,
        Race,
        GroupRide
    }

    public enum MpBanReason
    {
        None,
        ErrorCorrection
    }

    public enum RiderStatus
    {
        Waiting,
        Loaded,
        Running,
        Paused,
        Stopped,
        Offroad,
        Finished,
        Disconnected
    }

    public enum RiderDisplayStyle
    {
        NameShort,
        NameLong
    }
}

namespace MPCommon.Messages
{
    public enum RiderGender
    {
        Male,
        Female,
        Random
    }

    public enum TrainerType
    {
        Unknown,
        SmartTrainer,
        PowerMeter,
        Classic
    }
}
