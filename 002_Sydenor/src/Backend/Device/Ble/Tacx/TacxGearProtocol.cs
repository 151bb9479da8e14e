// Stand-in for the Tacx gear messages (feature flags, control point replies, gear setups and gear status): their layout is not in the program, so nothing is decoded. The request codes 4 and 5 are the ones the service writes.
using System;
using Sydenor.Backend.Device.Ble.Characteristic;
using Sydenor.Backend.Device.Commands;
using Sydenor.Backend.Device.Shifting;

namespace Sydenor.Backend.Device.Ble.Tacx;

public enum ControlPointOpCode : byte
{
	RequestFronGearConf = 4,
	RequestRearGearConf = 5
}

public enum ControlPointResponseOpCode
{
	Success
}

public class TacxFeatureValue : SuccessOnlyCharacteristicValue
{
	public TacxFeatureValue(byte[] data)
		: base(BleApi.Characteristics.TacxTrainingFeatureFlagsCharacteristic, data) => throw TacxGearTeethProcessor.NotInProgram();

	public bool GearConfigurationRequestSupport { get; }

	public bool GearStatusSupport { get; }
}

public class ControlPointValue : BaseCharacteristicValue
{
	public ControlPointValue(byte[] data)
		: base(BleApi.Characteristics.TacxTraininControlPointCharacteristic, data) => throw TacxGearTeethProcessor.NotInProgram();

	public ControlPointResponseOpCode Result { get; }

	public ControlPointOpCode RequestCode { get; }

	public byte[] Parameters { get; }

	public override CommandResponseCode ToDeviceCommandResponseCode() => CommandResponseCode.Success;
}

public class TacxGearTeethProcessor
{
	public void ProcessFrontGearConf(byte[] parameters) => throw NotInProgram();

	public void ProcessRearGearConf(byte[] parameters) => throw NotInProgram();

	public GearIndicator ProcessCurrentStatus(byte[] data, GearIndicator current) => throw NotInProgram();

	internal static NotSupportedException NotInProgram() => new("Tacx gear message layout is not in the program");
}
