/*
 * Parses a notification from one of the three Wattbike read characteristics into the echoed packet
 * number, the command code and the remaining payload. The constructor rejects any other
 * characteristic and frames shorter than 3 bytes. It also requires at least 5 bytes for the
 * commands in CommandsResponseWithMinLength5.
 */
using System;
using System.Collections.Generic;
using Sydenor.Backend.Device.Ble.Characteristic;
using Sydenor.Backend.Device.Ble.Extension;
using PeldaRia.Utils;

namespace Sydenor.Backend.Device.Ble.Wattbike;

public class WattbikeResponseValue : SuccessOnlyCharacteristicValue
{
    private static readonly List<Guid> SupportedCharacteristicsGuid = new()
    {
        BleApi.Characteristics.WattbikeAtomXRead,
        BleApi.Characteristics.WattbikeAtomRead,
        BleApi.Characteristics.WattbikeProtonRead
    };

    private static readonly HashSet<WattbikeCommand> CommandsResponseWithMinLength5 = new()
    {
        WattbikeCommand.CurrentGear,
        WattbikeCommand.InitRotationAndCalibration,
        WattbikeCommand.EventId,
        WattbikeCommand.ProtonSysName
    };

    /// <summary>
    /// Each request has a packet number that need to be responded in the response so we can match between them
    /// </summary>
    public int PacketNumber { get; }

    public WattbikeCommand CommandType { get; }

    public byte[] DataPayload { get; }

    public WattbikeResponseValue(Guid id, byte[] data) : base(id, data)
    {
        if (!SupportedCharacteristicsGuid.Contains(id))
        {
            throw new ArgumentException($"Invalid characteristic id {id.ToLogString()} for {nameof(WattbikeResponseValue)}.");
        }

        if (data is null or { Length: < 3 })
        {
            throw new ArgumentException($"Invalid data for {Id.ToLogString()} {data?.ToHexString()}.", nameof(data));
        }

        PacketNumber = data[0];
        // Byte 1 is not read here; the command code sits at index 2, and everything from index 3
        // on is the payload.
        CommandType = (WattbikeCommand)data[2];

        if (CommandsResponseWithMinLength5.Contains(CommandType) && data.Length < 5)
        {
            throw new ArgumentException(
                $"Invalid data for {Id.ToLogString()} {data.ToHexString()}. For Command Type {CommandType} data payload must have at least 5 bytes.",
                nameof(data));
        }

        // A 3-byte frame gives an empty payload, while a 5-byte CurrentGear frame gives 2 payload
        // bytes.
        DataPayload = data[3..];
    }
}
