/*
 * Builds outgoing Wattbike command packets. CreateStream starts every packet with a shared serial
 * byte and a model-specific device-info byte, and each builder then appends its command byte and
 * any payload. The serial is static, so it is shared by all packets and all models, and Reset sets
 * it back to zero.
 */
using Sydenor.Backend.Utils.IO;

namespace Sydenor.Backend.Device.Ble.Wattbike;

public static class WattbikeFactory
{
    private static byte packetSerialNumber;

    public static byte[] InitPacket(WattbikeModel wattbikeModel)
    {
        using var stream = CreateStream(wattbikeModel);
        stream.Write((byte)0x39);
        stream.Write((byte)0x66);
        stream.Write((byte)0x01);

        return stream.GetBytes();
    }

    public static byte[] SetSystemWeightPacket(WattbikeModel wattbikeModel, SystemWeightParams p)
    {
        using var stream = CreateStream(wattbikeModel);
        stream.Write((byte)0xBB);
        stream.Write(p.ByteData);

        return stream.GetBytes();
    }


    /// <summary>
    /// This command is needed to be enabled to receive a Current Gear
    /// </summary>
    public static byte[] GetCurrentGearPacket(WattbikeModel wattbikeModel)
    {
        using var stream = CreateStream(wattbikeModel);
        stream.Write((byte)0xB6);

        return stream.GetBytes();
    }

    private static MemoryStreamWriter CreateStream(WattbikeModel wattbikeModel)
    {
        var stream = new MemoryStreamWriter(new byte[20]);
        stream.Write(packetSerialNumber);
        stream.Write(WattbikeUtils.GetDeviceInfoByteForModel(wattbikeModel));

        // The serial is incremented after it is written, so the first packet after Reset carries 0
        // and the next carries 1.
        packetSerialNumber++;

        return stream;
    }

    public static void Reset() => packetSerialNumber = 0;
}
