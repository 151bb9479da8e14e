// Stand-in for the Muov bike's generated protocol messages: the layout is not in the program, so nothing is parsed or written.
using System;
using System.Collections.Generic;
using Google.Protobuf;

/// <summary>
/// Success is the first member, so it is also the default value 0.
/// </summary>
public enum StatusCodeEnum { Success, NotFound, AccessDenied, SizeMismatch, PermissionDenied, UnspecifiedError }

/// <summary>
/// Has no named members, so a property of this type defaults to 0 and names no value.
/// </summary>
public enum ControlPermissionEnum { }

public enum CalibrationDevice { }

public enum CalibrationStatus { }

/// <summary>
/// One property for each kind of message, and all of them are null unless set. ToByteArray always
/// throws NotSupportedException, so any send path that serialises a Message fails.
/// </summary>
public sealed class Message
{
    /// <summary>
    /// A single shared parser whose ParseFrom always throws NotSupportedException.
    /// </summary>
    public static MuovStandInParser Parser { get; } = new();
    public BikeDataMessage BikeDataMessage { get; set; }
    public CalibrationStatusMessage CalibrationStatus { get; set; }
    public StatusResponse StatusResponse { get; set; }
    public ControlPermissionResponse ControlPermissionResponse { get; set; }
    public BikeDataRequest BikeDataRequest { get; set; }
    public BikeModeRequest BikeModeRequest { get; set; }
    public ControlPermissionRequest ControlPermissionRequest { get; set; }
    public InfoRequest InfoRequest { get; set; }
    public GetRequest GetRequest { get; set; }
    public SetRequest SetRequest { get; set; }
    public SetRequestCollection SetRequestCollection { get; set; }

    public byte[] ToByteArray() => throw new NotSupportedException("Muov message layout is not in the program");
}

public sealed class MuovStandInParser
{
    public Message ParseFrom(byte[] data) => throw new NotSupportedException("Muov message layout is not in the program");
}

/// <summary>
/// Each Has flag is a separate property that setting the value does not change. A reader must check
/// the flag, because an unset value reads as 0.
/// </summary>
public sealed class BikeDataMessage
{
    public bool HasStatus { get; set; }
    public BikeStatus Status { get; set; }
    public bool HasTiltAngle { get; set; }
    public int TiltAngle { get; set; }
    public bool HasSteerAngle { get; set; }
    public int SteerAngle { get; set; }
    public bool HasLeftBrake { get; set; }
    public uint LeftBrake { get; set; }
    public bool HasRightBrake { get; set; }
    public uint RightBrake { get; set; }
    public bool HasPower { get; set; }
    public uint Power { get; set; }
    public bool HasSpeed { get; set; }
    public uint Speed { get; set; }
    public bool HasCadence { get; set; }
    public uint Cadence { get; set; }
    public bool HasFrontCrancksetGearIndex { get; set; }
    public uint FrontCrancksetGearIndex { get; set; }
    public bool HasRearCrancksetGearIndex { get; set; }
    public uint RearCrancksetGearIndex { get; set; }
    public bool HasLeftButtonStatus { get; set; }
    public ButtonStatus LeftButtonStatus { get; set; }
    public bool HasRightButtonStatus { get; set; }
    public ButtonStatus RightButtonStatus { get; set; }
}

public sealed class CalibrationProgress
{
    public uint Progress { get; set; }
    public uint LeftCycles { get; set; }
    public uint RightCycles { get; set; }
    public uint TotalRequiredCycles { get; set; }
}

public sealed class CalibrationStatusMessage
{
    /// <summary>
    /// ProgressCase is meant to tell which of Tilt, Steer or Brake is filled in. Nothing here ties
    /// it to them, and it defaults to None.
    /// </summary>
    public enum ProgressOneofCase { None, Tilt, Steer, Brake }

    public CalibrationDevice Component { get; set; }
    public CalibrationStatus Status { get; set; }
    public ProgressOneofCase ProgressCase { get; set; }
    public CalibrationProgress Tilt { get; set; }
    public CalibrationProgress Steer { get; set; }
    public CalibrationProgress Brake { get; set; }
}

public sealed class StatusResponse { public StatusCodeEnum Code { get; set; } }

public sealed class ControlPermissionResponse { public ControlPermissionEnum Permission { get; set; } }

public sealed class BikeDataRequest { }

public sealed class BikeModeRequest { public BikeModeEnum Mode { get; set; } }

public sealed class ControlPermissionRequest { }

public sealed class InfoRequest { }

public sealed class GetRequest { public uint Key { get; set; } }

/// <summary>
/// It is non-generic, so it does not clash with
/// System.Collections.Generic.KeyValuePair&lt;TKey,TValue&gt; despite the using.
/// </summary>
public sealed class KeyValuePair
{
    public uint Key { get; set; }
    public ByteString Value { get; set; }
}

public sealed class SetRequest { public KeyValuePair Data { get; set; } }

/// <summary>
/// Data is getter-only and starts empty: entries are added to it, but the list cannot be replaced.
/// </summary>
public sealed class SetRequestCollection { public List<KeyValuePair> Data { get; } = new(); }
