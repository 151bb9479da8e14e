/*
 * Validates and unpacks a 13-byte frame from the Tacx FE read characteristic. The first byte must
 * be the sync value, and the last must equal the checksum of the other twelve. The eight bytes
 * starting at index 4 are parsed as an ANT+ page.
 */
using System;
using System.Linq;
using Sydenor.Backend.Device.Ant;
using Sydenor.Backend.Device.Ant.FitnessEquipment;
using Sydenor.Backend.Device.Ble.Characteristic;
using Sydenor.Backend.Device.Ble.Extension;
using PeldaRia.Utils;

namespace Sydenor.Backend.Device.Ble.Tacx;

public class TacxValue : SuccessOnlyCharacteristicValue
{
	private const int SyncByte = 164;

	public byte[] PageData { get; }

	public BaseAntPlusPageValue FePageValue { get; }

	public TacxValue(byte[] data)
		: base(BleApi.Characteristics.TacxFecRead, data)
	{
		if (data == null || data.Length != 13 || data[0] != 164)
		{
			throw new ArgumentException("Invalid data for " + Id.ToLogString() + " " + data?.ToHexString() + ".", "data");
		}
		// The checksum is computed over bytes 0–11 and compared with byte 12.
		if (data[data.Length - 1] != TacxFactory.CheckSum(data.Take(data.Length - 1).ToArray()))
		{
			throw new ArgumentException("Invalid checksum for " + Id.ToLogString() + " " + data.ToHexString() + ".", "data");
		}
		// Bytes 1–3 are skipped, bytes 4–11 form the page, and byte 12 is the checksum.
		PageData = data.Skip(4).Take(8).ToArray();
		FePageValue = FePageFactory.ParsePage(PageData);
	}
}
