/*
 * Builds the weight write packet: two fixed leading bytes, 3 then 1, followed by the byte encoding
 * of the weight parameters.
 */
using Sydenor.Backend.Utils.IO;

namespace Sydenor.Backend.Device.Ble.StagesCycling;

public static class StagesFactory
{
	public static byte[] SetSystemWeightPacket(SystemWeightParams p)
	{
		using MemoryStreamWriter memoryStreamWriter = new MemoryStreamWriter();
		memoryStreamWriter.Write((byte)3);
		memoryStreamWriter.Write((byte)1);
		memoryStreamWriter.Write(p.ByteData);
		return memoryStreamWriter.GetBytes();
	}
}
