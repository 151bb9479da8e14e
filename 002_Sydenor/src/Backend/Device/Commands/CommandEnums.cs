/*
 * Command identifiers, result codes and the callback that reports a command's outcome. CommandType
 * is a 64-bit flag set: each command owns one bit, and combined members name the bundle a device
 * class supports, so support can be tested with a bitwise AND.
 */
using System;
using Sydenor.Backend.Utils;

namespace Sydenor.Backend.Device.Commands
{
    /// <summary>
    /// Receives a finished command's status and its result as a plain object, which the handler
    /// must cast to the type it expects.
    /// </summary>
    public delegate void CommandAction(CommandResponseStatus responseStatus, object responseData);

    /// <summary>
    /// Numbering starts at 1, so default(CommandResponseCode), which is 0, matches no named member.
    /// </summary>
    public enum CommandResponseCode
    {
        Success = 1,
        NotSupported = 2,
        InvalidParameter = 3,
        OperationFailed = 4,
        UnexpectedResult = 5,
        TypeMismatch = 6,
        Expired = 7,
    }

    [Flags]
    public enum CommandType : long
    {
        None = 0,

        //Connected device specific commands
        SetTargetPower = 1,
        SetSimParameters = 1 << 1,
        SetTargetGear = 1 << 2,
        GetCurrentGear = 1 << 3,
        GetResistanceControlType = 1 << 4,
        SetResistanceControlType = 1 << 5,
        SupportGearing = 1 << 6,
        SetCircumference = 1 << 7,
        SetSystemWeight = 1 << 8,
        SetTargetInclination = 1 << 9,

        GetAutoZeroSupport = 1 << 10,
        GetAutoZero = 1 << 11,
        SetAutoZero = 1 << 12,
        SetManualZeroSupport = 1 << 13,
        SetManualZero = 1 << 14,

        RequestCrankLength = 1 << 15,
        SetCrankLength = 1 << 16,

        WarmupRollDownCalibration = 1 << 17,
        StartRollDownCalibration = 1 << 18,
        StopRollDownCalibration = 1 << 19,
        GetRollDownCalibrationStatus = 1 << 20,
        GetRollDownCalibrationParameters = 1 << 21,
        GetRollDownCalibrationType = 1 << 22,

        GetBatteryLevel = 1 << 30,
        /// <summary>
        /// From here on the literal is long, because int 1 &lt;&lt; 31 is negative and would widen
        /// to a value with every high bit set.
        /// </summary>
        GetPnPId = 1L << 31,

        //Used with RUNNING_DEVICE type
        [ObsoleteRunningMode]
        RunningDevice = GetBatteryLevel | SetSimParameters,

        /// <summary>
        /// GetBatteryLevel (bit 30) plus bits 0 to 3, giving 0x4000000F.
        /// </summary>
        CyclingDevice = GetBatteryLevel | GetCurrentGear | SetTargetGear | SetSimParameters | SetTargetPower,

        GetSensorLocation = 1L << 39,
        GetSupportedSensorLocations = 1L << 40,

        //Connected device Zwift Device Service specific commands
        RequestFtmsControl = 1L << 50,
        StartTraining = 1L << 51,
        PauseTraining = 1L << 52,
        ResumeTraining = 1L << 53,
        StopTraining = 1L << 54,

        //ZDS device commands
        SetAuthChallengeResponse = 1L << 55,

        RequestAntPage = 1L << 60,

        //Combo commands
        ZwiftDeviceService = SetSystemWeight | GetCurrentGear | SetTargetGear | SetSimParameters | SetTargetPower,
        
        /// <summary>
        /// Bits 51 to 54, the four training state commands.
        /// </summary>
        TrainingController = StartTraining | PauseTraining | ResumeTraining | StopTraining,
    }
}
