using System;
using NLog;
using Sydenor.Backend.Device.Ble.Characteristic;
using Google.Protobuf;
using Sydenor.Backend.Device.Commands;

namespace Sydenor.Backend.Device.Ble.Muov
{
    /// <summary>
    /// Represents a single MUOV BLE characteristic value (one of SYNC_TX / SYNC_RX / ASYNC),
    /// parsed as a generic Protobuf Message (Muov message). Nullable wrapper provided for optional sections.
    /// </summary>
    public class MuovCharacteristicValue : SuccessOnlyCharacteristicValue
    {
        private static readonly ILogger Log = LogManager.GetCurrentClassLogger();

        private static bool Debug => Log.IsDebugEnabled;

        /// <summary>
        /// Parses one protobuf message and exposes its optional parts. Each part is left null when
        /// the message does not carry it.
        /// </summary>
        public MuovCharacteristicValue(MuovCharacteristicType type, byte[] data) 
            : base(type.GetGuid(), data)
        {
            this.Type = type;
            
            // Empty data is rejected before parsing, so every instance holds a parsed message.
            if (data == null || data.Length <= 0)
            {
                throw new ArgumentOutOfRangeException(nameof(data));
            }
            
            // May throw on malformed bytes; the exception propagates out of the constructor.
            var parsed = global::Message.Parser.ParseFrom(data);
            this.Message = parsed;
            
            // Several parts can be present in one message; each is wrapped independently.
            if (parsed.BikeDataMessage != null)
            {
                this.BikeData = new MuovBikeData(parsed.BikeDataMessage);
            }
            if (parsed.CalibrationStatus != null)
            {
                this.CalibrationStatus = new MuovCalibrationStatus(parsed.CalibrationStatus);
            }
            if (parsed.StatusResponse != null)
            {
                this.StatusCode = (StatusCodeEnum?) parsed.StatusResponse.Code;
            }
            if (parsed.ControlPermissionResponse != null)
            {
                this.ControlPermission = (ControlPermissionEnum?) parsed.ControlPermissionResponse.Permission;
            }
        }

        /// <summary>
        /// The logical type of characteristic
        /// </summary>
        public MuovCharacteristicType Type { get; }

        /// <summary>
        /// The Muov message
        /// </summary>
        public Message Message { get; }

        /// <summary>
        /// Convenience feature exposing the nested bike data when available.
        /// </summary>
        public MuovBikeData BikeData { get; }

        /// <summary>
        /// Convenience feature exposing the nested calibration info when available.
        /// </summary>
        public MuovCalibrationStatus CalibrationStatus { get; }

        /// <summary>
        /// Returns status code
        /// </summary>
        public StatusCodeEnum? StatusCode { get; }

        /// <summary>
        /// Returns control permission
        /// </summary>
        public ControlPermissionEnum? ControlPermission { get; }
    }
}
