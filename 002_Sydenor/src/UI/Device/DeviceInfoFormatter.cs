using PeldaRia.Utils.Formatters;
using Sydenor.UI.Common.Formatters;

using Sydenor.Backend.Device;

using Sydenor.Backend.Utils.Units;

using System;

namespace Sydenor.UI.Device
{
	/// <summary>
	/// Turns device info into display strings; missing text fields show "N/A".
	/// </summary>
	public class DeviceInfoFormatter
	{
		private readonly BaseDevice device;

		public DeviceInfoFormatter(BaseDevice device)
		{
			// Null device fails at construction, so the getters never check it.
			this.device = device ?? throw new ArgumentException("Device can not be null");
		}

		public string GetBatteryStatus()
		{
			// Returns null, not "N/A", when the battery level is unknown, so callers can hide the
			// row; the ?? 0 is only there to unwrap the nullable.
			return device.DeviceInfo.BatteryLevel != null ? PercentFormatter.Format(device.DeviceInfo.BatteryLevel ?? 0, UnitFormat.Style2) : null;
		}

		public string GetManufacturer()
		{
			return device.DeviceInfo.Manufacturer ?? "N/A";
		}

		public string GetFwRevision()
		{
			return device.DeviceInfo.FwRevision ?? "N/A";
		}

		public string GetSwRevision()
		{
			return device.DeviceInfo.SwRevision ?? "N/A";
		}

		public string GetHwRevision()
		{
			return device.DeviceInfo.HwRevision ?? "N/A";
		}

		public string GetSerial()
		{
			return device.DeviceInfo.SerialNumber ?? "N/A";
		}

		public string GetModel()
		{
			return device.DeviceInfo.ModelNumber ?? "N/A";
		}

		public string GetLocation()
		{
			return device.DeviceInfo.Location ?? "N/A";
		}
	}
}
