/*
 * Parses a notification from the read characteristic: the first byte is the operation code and the
 * remaining bytes are the response payload. For the weight operation, the payload must be exactly
 * five bytes. Its first byte is skipped and the other four are decoded as rider and bike weight.
 */
using System;
using System.Linq;
using Sydenor.Backend.Device.Ble.Characteristic;
using Sydenor.Backend.Device.Ble.Extension;
using Sydenor.Backend.Device.Commands;
using PeldaRia.Utils;

namespace Sydenor.Backend.Device.Ble.StagesCycling;

public class ControlPointValue : BaseCharacteristicValue
{
	public OperationCode OperationCode { get; }

	public byte[] ResponseData { get; }

	public SystemWeightParams SystemWeightParams { get; }

	public ControlPointValue(byte[] data)
		: base(BleApi.Characteristics.StagesRead, data)
	{
		if (data == null || data.Length == 0)
		{
			throw new ArgumentException("Invalid data for " + Id.ToLogString() + " " + data?.ToHexString() + ".", "data");
		}
		OperationCode = (OperationCode)data[0];
		ResponseData = data.Skip(1).ToArray();
		if (OperationCode == OperationCode.GetSetWeight)
		{
			if (ResponseData.Length != 5)
			{
				throw new ArgumentException($"Invalid data for {Id.ToLogString()}; " + $"OpCode: {OperationCode}, Data: {ResponseData.ToHexString()}.", "ResponseData");
			}
			SystemWeightParams = new SystemWeightParams(ResponseData.Skip(1).ToArray());
		}
	}

	/// <summary>
	/// Always reports success; bad data is rejected earlier, by the constructor throwing.
	/// </summary>
	public override CommandResponseCode ToDeviceCommandResponseCode()
	{
		return CommandResponseCode.Success;
	}
}
