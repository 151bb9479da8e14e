using System;

namespace Sydenor.Backend.Device.WahooFtnp.Tcp.Model
{
    /// <summary>
    /// These are bit flags, so one property byte can hold several at once; Read and Notify together
    /// give 0x5.
    /// </summary>
    [Flags]
    public enum CharacteristicType : byte
    {
        None = 0x0,
        Read = 0x1,
        Write = 0x2,
        Notify = 0x4
    }

    /// <summary>
    /// Each value is the message type byte on the wire, so existing values must not be renumbered.
    /// </summary>
    public enum WftnpMessageTypes : byte
    {
        DiscoverServices = 0x1,
        DiscoverCharacteristics = 0x2,
        ReadCharacteristic = 0x3,
        WriteCharacteristic = 0x4,
        EnableCharacteristicNotifications = 0x5,
        CharacteristicNotification = 0x6,
        Echo = 0x7,
    }

    /// <summary>
    /// Response codes are wire values sent back by the device; keep each number as it is.
    /// </summary>
    public enum WftnpMessageResponseCode : byte
    {
        /// <summary>
        /// No error occurred
        /// </summary>
        Success = 0x00,

        /// <summary>
        /// The message type was not recognized.
        ///For example, this may happen if a device that supports v1.1 of the protocol receives a
        ///message type that was added in v1.2, but the device thinks the request originated using
        ///version 1.1 of the protocol.
        /// </summary>
        UnknownMessageType = 0x01,

        /// <summary>
        /// An error occurred that cannot be sent with a more specific error code.
        /// </summary>
        UnexpectedError = 0x02,

        /// <summary>
        /// The requested service was not found.
        /// </summary>
        ServiceNotFound = 0x03,

        /// <summary>
        /// The requested characteristic was not found
        /// </summary>
        CharacteristicNotFound = 0x04,

        /// <summary>
        /// The request was for an operation that isn’t supported by the characteristic. For example,
        /// this code would be used if the Notify flag wasn’t set and the controller attempted to enable
        /// notifications on the characteristic.
        /// </summary>
        CharacteristicOperationNotSupported = 0x05,

        /// <summary>
        /// The value T sent to the WriteCharacteristic message was invalid. For example vendor
        /// specifci characteristic requiress specific values to be written.
        /// </summary>
        CharacteristicWriteFailed = 0x06,

        /// <summary>
        /// The version used in the message header is not a version that is supported by the device. The
        /// version of the protocol is the first octet of the message and must be 0x01 in this
        /// specification.
        /// </summary>
        UnknownProtocolVersion = 0x07,
    }
}
