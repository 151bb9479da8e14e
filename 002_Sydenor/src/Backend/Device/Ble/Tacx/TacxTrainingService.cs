/*
 * Reads gear configuration and live gear position from a Tacx training BLE service and publishes
 * gear changes through IShiftingIndicator. Setup is a chain of callbacks. Discovery stores the
 * control point and gear status characteristics and reads the feature flags. If both gear features
 * are supported, the service subscribes to the control point, requests the front configuration,
 * then the rear configuration, and finally subscribes to gear status. Each status notification is
 * turned into a GearIndicator, and the service is ready once it is subscribed and has a first
 * indicator. Devices without the features are made ready with shifting turned off, and a failure
 * at any step marks the service failed.
 */
using System;
using System.Collections.Generic;
using Sydenor.Backend.Device.Ant;
using Sydenor.Backend.Device.Ant.FitnessEquipment;
using Sydenor.Backend.Device.Ble.Extension;
using Sydenor.Backend.Device.Ble.HwInterface;
using Sydenor.Backend.Device.Ble.Service;
using Sydenor.Backend.Device.Commands;
using Sydenor.Backend.Device.Logging;
using Sydenor.Backend.Device.Shifting;
using Sydenor.Backend.Logging;
using Sydenor.Backend.Utils.IO;
using PeldaRia.Logging;
using PeldaRia.Utils;
using Unity.VisualScripting;

namespace Sydenor.Backend.Device.Ble.Tacx;

public class TacxTrainingService : BleService, IShiftingIndicator
{
	private static readonly NLog.ILogger Log = SydenorLogger.GetLogger();

	/// <summary>
	/// Receives the front and rear gear configurations from control point replies before any status
	/// data is passed to it.
	/// </summary>
	private readonly TacxGearTeethProcessor gearTeethProcessor = new TacxGearTeethProcessor();

	private BleCharacteristicInfo controlPointCharacteristic;

	private BleCharacteristicInfo gearStatusCharacteristic;

	private bool gearStatusSubscribed;

	private static bool Debug => Log.IsDebugEnabled && global::Sydenor.Backend.Settings.AppConfig.DebugBleTacx;

	public GearIndicator CurrentGearIndicator { get; private set; }

	public ShiftingType ShiftingType { get; private set; }

	public event Action<GearIndicator, GearIndicator> CurrentGearChanged;

	public TacxTrainingService(BleServiceInfo serviceInfo, IDeviceEnvironment settings, IBleHwInterface hwInterface, ServiceStateChanged serviceStateChanged, ServiceCapabilitiesUpdated serviceCapabilitiesUpdated, FixType fixesToApply = FixType.None)
		: base(serviceInfo, settings, hwInterface, serviceStateChanged, serviceCapabilitiesUpdated, fixesToApply)
	{
		// Front-and-rear shifting is assumed until the feature flags say otherwise.
		ShiftingType = ShiftingType.FronAndRear;
	}

	protected override void CharacteristicsDiscovered(BleResponse<List<BleCharacteristicInfo>> response)
	{
		response.Data.ForEach(delegate(BleCharacteristicInfo characteristic)
		{
			// Only the feature flags read starts the setup chain; the other two characteristics
			// are just stored for later steps.
			if (characteristic.MatchGuid(BleApi.Characteristics.TacxTrainingFeatureFlagsCharacteristic))
			{
				ReadCharacteristic(characteristic, FeatureFlagsCharacteristicRead);
			}
			else if (characteristic.MatchGuid(BleApi.Characteristics.TacxTraininControlPointCharacteristic))
			{
				controlPointCharacteristic = characteristic;
			}
			else if (characteristic.MatchGuid(BleApi.Characteristics.TacxTrainingGearStatusCharacteristic))
			{
				gearStatusCharacteristic = characteristic;
			}
		});
	}

	private void StatusCharacteristicRead(IBleHwInterface hwInterface, BleCharacteristicInfo characteristic, BleResponse<byte[]> response)
	{
		if (Debug)
		{
			Log.Debug("[{Device}] Tacx gear status read: {Data}", characteristic.ToLogObject(), response?.Data?.ToHexString());
		}
		// A failed status read is logged and ignored, and the current indicator is kept.
		if (response == null || !response.IsSuccess || response.Data == null)
		{
			Log.Warn("[{Device}] Tacx gear status read failed", characteristic.ToLogObject());
			return;
		}
		// The processor receives the current indicator as context; a non-null result is copied
		// into a fresh GearIndicator holding only the front and rear indices.
		GearIndicator gearIndicator = gearTeethProcessor.ProcessCurrentStatus(response.Data, CurrentGearIndicator);
		GearIndicator newGearIndicator = null;
		if (gearIndicator != null)
		{
			newGearIndicator = new GearIndicator(gearIndicator.FrontGearIndex, gearIndicator.RearGearIndex);
		}
		// Listeners are notified only on a change; a null result, or one equal to the current
		// indicator, does nothing.
		if (!(newGearIndicator == null) && newGearIndicator != CurrentGearIndicator)
		{
			GearIndicator previousGearIndicator = CurrentGearIndicator;
			CurrentGearIndicator = newGearIndicator;
			this.CurrentGearChanged?.Invoke(CurrentGearIndicator, previousGearIndicator);
			// Readiness is checked again because CheckState needs a non-null indicator.
			CheckAndSetState();
			if (Debug)
			{
				Log.Debug("[{Device}] new status data: {@StatusData}", characteristic.ToLogObject(), CurrentGearIndicator);
			}
		}
	}

	private void StatusCharacteristicSubscribed(IBleHwInterface hwInterface, BleCharacteristicInfo characteristic, BleResponse response)
	{
		if (Debug)
		{
			Log.Debug("[{Device}] Tacx gear status subscribed", characteristic.ToLogObject());
		}
		gearStatusSubscribed = true;
		// Subscribing alone does not make the service ready; CheckState also waits for the first
		// gear indicator.
		CheckAndSetState();
	}

	private void FeatureFlagsCharacteristicRead(IBleHwInterface hwInterface, BleCharacteristicInfo characteristic, BleResponse<byte[]> response)
	{
		if (Debug)
		{
			Log.Debug("[{Device}] Tacx feature flags read: {Data}", characteristic.ToLogObject(), response?.Data?.ToHexString());
		}
		if (response == null || !response.IsSuccess || response.Data == null)
		{
			// Without feature flags, the setup path cannot be chosen, so the service fails.
			base.State = ServiceState.Failed;
			Log.Warn("[{Device}] Tacx feature flags read failed", characteristic.ToLogObject());
			return;
		}
		CommandResponseCode commandResponseCode = CheckCharacteristicResponse(characteristic, response, (BleCharacteristicInfo info, BleResponse<byte[]> bleResponse) => new TacxFeatureValue(response.Data), out var value);
		if (Debug)
		{
			Log.Debug("[{Device}] Tacx feature flags read: {Data}]", characteristic.ToLogObject(), value.ToString());
		}
		if (commandResponseCode != CommandResponseCode.Success)
		{
			Log.Warn("[{Device}] Reading feature flags was not success", characteristic.ToLogObject());
			base.State = ServiceState.Failed;
			return;
		}
		// Both gear configuration requests and gear status must be supported. Setup then continues
		// by subscribing to the control point, whose subscribe callback sends the front request.
		if (value.GearConfigurationRequestSupport && value.GearStatusSupport)
		{
			ShiftingType = ShiftingType.FronAndRear;
			SubscribeCharacteristic(controlPointCharacteristic, ControlPointCharacteristicSubscribed, ControlPointCharacteristicRead, forceNotification: true);
			return;
		}
		Log.Info("[{Device}] Tacx device does not support gear configuration (shifting)", characteristic.ToLogObject());
		// With shifting off, the indicator is cleared and Ready is set directly, because
		// CheckState could never pass without a gear status subscription.
		CurrentGearIndicator = null;
		ShiftingType = ShiftingType.None;
		base.State = ServiceState.Ready;
	}

	private void ControlPointCharacteristicRead(IBleHwInterface hwInterface, BleCharacteristicInfo characteristic, BleResponse<byte[]> response)
	{
		if (Debug)
		{
			Log.Debug("[{Device}] control point data: {Data}", characteristic.ToLogObject(), response?.Data?.ToHexString());
		}
		// Setup fails if the reply cannot be parsed or if the device reports anything but success
		// for the request.
		if (CheckCharacteristicResponse(characteristic, response, (BleCharacteristicInfo _, BleResponse<byte[]> bleResponse) => new ControlPointValue(bleResponse.Data), out var value) != CommandResponseCode.Success || value.Result != ControlPointResponseOpCode.Success)
		{
			Log.Warn("[{Device}] Reading ControlPoint was not success", characteristic.ToLogObject());
			base.State = ServiceState.Failed;
			return;
		}
		switch (value.RequestCode)
		{
		case ControlPointOpCode.RequestFronGearConf:
			gearTeethProcessor.ProcessFrontGearConf(value.Parameters);
			// With the front configuration stored, 5 is sent as the rear configuration request, as
			// the log messages name it.
			if (SendRequestControl(5))
			{
				if (Debug)
				{
					Log.Debug("[{Device}] Tacx - RequestRearGearConf was sent", characteristic.ToLogObject());
				}
				return;
			}
			Log.Warn("[{Device}] Tacx - RequestRearGearConf was not sent", characteristic.ToLogObject());
			base.State = ServiceState.Failed;
			return;
		case ControlPointOpCode.RequestRearGearConf:
			gearTeethProcessor.ProcessRearGearConf(value.Parameters);
			// Gear status is subscribed last, once both configurations are known and the status
			// data can be interpreted.
			SubscribeCharacteristic(gearStatusCharacteristic, StatusCharacteristicSubscribed, StatusCharacteristicRead, forceNotification: true);
			return;
		}
		// Any other request code is only logged; the service state is left unchanged.
		Log.Warn("[{Device}] ControlPoint return unsupported response for RequestCode: {RequestCode}", characteristic.ToLogObject(), value.RequestCode);
	}

	private void ControlPointCharacteristicSubscribed(IBleHwInterface hwInterface, BleCharacteristicInfo characteristic, BleResponse response)
	{
		// Sends 4, the front configuration request, after notifications are on, so its reply
		// arrives through ControlPointCharacteristicRead.
		if (SendRequestControl(4))
		{
			if (Debug)
			{
				Log.Debug("[{Device}] Tacx gear status subscribed and RequestFronGearConf was sent", characteristic.ToLogObject());
			}
		}
		else
		{
			Log.Warn("[{Device}] Tacx gear status subscribed and RequestFronGearConf was not sent", characteristic.ToLogObject());
			base.State = ServiceState.Failed;
		}
	}

	/// <summary>
	/// Writes a one-byte request with response. The write callback only logs failures; the device's
	/// answer comes separately through ControlPointCharacteristicRead.
	/// </summary>
	private bool SendRequestControl(byte opCode)
	{
		using MemoryStreamWriter memoryStreamWriter = new MemoryStreamWriter();
		memoryStreamWriter.Write(opCode);
		return WriteCharacteristicRaw(controlPointCharacteristic, memoryStreamWriter.GetBytes(), BleCharacteristicWriteType.WriteWithResponse, delegate(IBleHwInterface _, BleCharacteristicInfo _, BleResponse<BleCharacteristicWriteType> response)
		{
			if (!response.IsSuccess)
			{
				Log.OncePerApp(ServiceInfo, response.Error)?.Error("[{Devie}] Error: {Error}", ServiceInfo.ToLogObject(), response.Error.ToString());
			}
		});
	}

	protected override BleCharacteristicInfo GetCharacteristicForCommandType(CommandType type)
	{
		// No commands are routed to this service; every command type is logged and gets null.
		Log.Warn("[{Device}] Tacx Training Service does not support commands [CommandType: {CommandType}]", ServiceInfo.ToLogObject(), type);
		return null;
	}

	protected override bool CheckState()
	{
		// Ready requires both characteristics, the status subscription and a first gear indicator.
		if (controlPointCharacteristic != null && gearStatusCharacteristic != null && gearStatusSubscribed)
		{
			return CurrentGearIndicator != null;
		}
		return false;
	}
}
