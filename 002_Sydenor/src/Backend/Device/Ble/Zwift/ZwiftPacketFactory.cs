using Google.Protobuf;
using Sydenor.Backend.Device.Ble.Zwift.Crypto;
using Sydenor.Backend.Device.Ble.Zwift.ProtoBuffer;
using Sydenor.Backend.Utils.IO;
using Sydenor.Common.Data.Services;

namespace Sydenor.Backend.Device.Ble.Zwift
{
	public static class ZwiftPacketFactory
	{
		public static byte[] GetRideOnMessage()
		{
			return ZwiftConstants.RideOnMessageData;
		}

		public static byte[] GetRideOnEliteMessage()
		{
			return ZwiftConstants.RideOnMessageEliteData;
		}

		public static byte[] GetRideOnMessage(LocalKeyProvider keyProvider, byte[] rideOnMessageData = null)
		{
			using var writer = new MemoryStreamWriter();
			// Order is ride-on, request-start, then public key; a null argument falls back to the
			// standard ride-on bytes.
			writer.Write(rideOnMessageData ?? ZwiftConstants.RideOnMessageData);
			writer.Write(ZwiftConstants.RequestStartMessageData);
			writer.Write(keyProvider.GetPublicKeyBytes());

			return writer.GetBytes();
		}

		public static byte[] GetGearRequestHubCommandPacket()
		{
			using var writer = new MemoryStreamWriter();

			writer.Write((byte)0);
			// Payload is the serialized HubRequest with DataId 520, written after a zero prefix
			// byte.
			writer.Write(new HubRequest {DataId = 520}.ToByteArray());
			
			return writer.GetBytes();
		}

		public static byte[] GetHubCommandPacket(GearRatioParams gearRatioParams)
		{
			return GetHubCommandPacketInternal(gearRatioParams);
		}

		public static byte[] GetHubCommandPacket(SystemWeightParams systemWeightParams)
		{
			return GetHubCommandPacketInternal(systemWeightParams);
		}

		public static byte[] GetHubCommandPacket(SimParams simParams)
		{
			return GetHubCommandPacketInternal(simParams);
		}

		public static byte[] GetHubCommandPacket(PowerParams simParams)
		{
			return GetHubCommandPacketInternal(simParams);
		}

		public static byte[] GetAuthenticationResponsePacket(byte[] data)
		{
			using var writer = new MemoryStreamWriter();

			// Header is byte 255 followed by ushort 4, then the response data unchanged.
			writer.Write((byte)255);
			writer.Write((ushort)4);
			writer.Write(data);

			return writer.GetBytes();
		}

		private static byte[] GetHubCommandPacketInternal(BaseZwiftProtocolParams hubCommand)
		{
			using var writer = new MemoryStreamWriter();

			// Every hub command shares this single prefix byte 4 ahead of its encoded parameters.
			writer.Write((byte)4);
			writer.Write(hubCommand.ByteData);
			
			return writer.GetBytes();
		}
	}
}
