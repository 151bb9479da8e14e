using Sydenor.Backend.Device.Ble.HwInterface;
using Sydenor.Backend.Device.Ble.Zwift.Crypto;
using Sydenor.Backend.Device.Ble.Zwift.ProtoBuffer;
using Sydenor.Common.Data.Services;
using Sydenor.Device.Common;

namespace Sydenor.Backend.Device.Ble.Zwift
{
	/// <summary>
	/// Trainer service variant that sends its writes with acknowledgement and opens the handshake
	/// with the Elite ride-on bytes.
	/// </summary>
	public class ZwiftEliteService : ZwiftService
	{
		/// <summary>
		/// Internal, so instances come only from inside this assembly; the base receives
		/// WriteWithResponse, the Elite ride-on payload and a true flag.
		/// </summary>
		internal ZwiftEliteService(
			ZwiftDeviceType deviceType,
			BleServiceInfo service,
			Caliburn.Micro.IEventAggregator messenger,
			IDeviceEnvironment settings,
			IBleHwInterface hwInterface,
			Service.ServiceStateChanged serviceStateChanged,
			Service.ServiceCapabilitiesUpdated serviceCapabilitiesUpdated) 
			: base(
				deviceType, 
				service, 
				messenger, 
				settings, 
				hwInterface, 
				serviceStateChanged, 
				serviceCapabilitiesUpdated, 
				BleCharacteristicWriteType.WriteWithResponse, 
				ZwiftPacketFactory.GetRideOnEliteMessage(), 
				true)
		{
		}
	}
}
