/*
 * Drives a BLE service that sends rider and bike weight to the device through a write
 * characteristic and listens for replies on a read characteristic. Discovery stores both
 * characteristics, enables the weight command and subscribes to the read characteristic. The
 * service is ready once that subscription completes. A set-weight command builds its weights from
 * the environment settings and writes them only when they differ from the last weight the device
 * reported, or when the resend interval has passed. Weight replies refresh that cached value.
 */
using System;
using System.Collections.Generic;
using Sydenor.Backend.Device.Ble.Extension;
using Sydenor.Backend.Device.Ble.HwInterface;
using Sydenor.Backend.Device.Ble.Service;
using Sydenor.Backend.Device.Commands;
using Sydenor.Backend.Device.Logging;
using Sydenor.Backend.Logging;
using PeldaRia.Logging;
using PeldaRia.Utils;
using PeldaRia.Utils.Clocks;

namespace Sydenor.Backend.Device.Ble.StagesCycling;

public class StagesService : BleService
{
	private static readonly NLog.ILogger Log = SydenorLogger.GetLogger();

	/// <summary>
	/// An unchanged weight is still rewritten once this much time has passed since the last write.
	/// </summary>
	private static readonly TimeSpan WeightSendInterval = TimeSpan.FromSeconds(10.0);

	private BleCharacteristicInfo stagesReadCharacteristic;

	private BleCharacteristicInfo stagesWriteCharacteristic;

	private bool readCharacteristicSubscribed;

	/// <summary>
	/// Last weight the device reported; it stays null until a weight reply arrives, and while it is
	/// null NeedsSendWeight is true for any new value.
	/// </summary>
	private SystemWeightParams systemWeightOnDevice;

	private static bool Debug => Log.IsDebugEnabled && global::Sydenor.Backend.Settings.AppConfig.DebugBleStages;

	/// <summary>
	/// MinValue makes the time test pass on the first send, because MinValue plus 10 s is still far
	/// below any real clock value.
	/// </summary>
	private TimeSpan weightSend = TimeSpan.MinValue;

	public StagesService(BleServiceInfo serviceInfo, IDeviceEnvironment settings, IBleHwInterface hwInterface, ServiceStateChanged serviceStateChanged, ServiceCapabilitiesUpdated serviceCapabilitiesUpdated)
		: base(serviceInfo, settings, hwInterface, serviceStateChanged, serviceCapabilitiesUpdated, FixType.None)
	{
	}

	public override bool SendCommand(Command command)
	{
		BleCharacteristicInfo characteristic = CheckServiceCanSendCommand(command);
		if (characteristic == null)
		{
			return false;
		}
		if (command.Type == CommandType.SetSystemWeight)
		{
			// The factory reads the weights from the current environment settings;
			// SendSetSystemWeight then decides whether a write is actually needed.
			return this.ProcessBasicCommand(command, characteristic, () => new SystemWeightParams(settings), SendSetSystemWeight);
		}
		return base.SendCommand(command);
	}

	protected override BleCharacteristicInfo GetCharacteristicForCommandType(CommandType type)
	{
		// Only the weight command maps to a characteristic; every other type gets null.
		if (type != CommandType.SetSystemWeight)
		{
			return null;
		}
		return stagesWriteCharacteristic;
	}

	protected override void CharacteristicsDiscovered(BleResponse<List<BleCharacteristicInfo>> response)
	{
		response.Data.ForEach(delegate(BleCharacteristicInfo characteristic)
		{
			if (characteristic.MatchGuid(BleApi.Characteristics.StagesWrite))
			{
				AddSupportedCommand(CommandType.SetSystemWeight);
				stagesWriteCharacteristic = characteristic;
			}
			else if (characteristic.MatchGuid(BleApi.Characteristics.StagesRead))
			{
				SubscribeCharacteristic(characteristic, ReadCharacteristicSubscribed, ReadCharacteristicRead, forceNotification: true);
				stagesReadCharacteristic = characteristic;
			}
		});
		// If either characteristic is missing after discovery, the service is marked failed.
		if (stagesWriteCharacteristic == null || stagesReadCharacteristic == null)
		{
			base.State = ServiceState.Failed;
		}
	}

	private void ReadCharacteristicSubscribed(IBleHwInterface source, BleCharacteristicInfo characteristic, BleResponse response)
	{
		readCharacteristicSubscribed = true;
		CheckAndSetState();
	}

	private void ReadCharacteristicRead(IBleHwInterface source, BleCharacteristicInfo characteristic, BleResponse<byte[]> response)
	{
		// The pending command is removed before the reply is parsed, so it is cleared even when
		// parsing or the response fails.
		CommandWrapper pendingCommand = GetAndRemoveCommand(stagesWriteCharacteristic);
		// ControlPointValue's constructor throws on empty data or on a weight payload that is not
		// five bytes long.
		CommandResponseCode commandResponseCode = CheckCharacteristicResponse(characteristic, response, (BleCharacteristicInfo info, BleResponse<byte[]> bleResponse) => new ControlPointValue(bleResponse.Data), out var value);
		Command command = pendingCommand?.Command;
		if (command == null && Debug)
		{
			Log.Debug("[{Device}] Read unsolicited message: {Response}", characteristic.ToLogObject(), response.Data.ToHexString());
		}
		// Errors are reported against the pending command, which is null for unsolicited messages.
		if (commandResponseCode != CommandResponseCode.Success)
		{
			BleService.InvokeError(pendingCommand, commandResponseCode);
		}
		else if (value.OperationCode == OperationCode.GetSetWeight)
		{
			// Any weight reply, solicited or not, replaces the cached device weight that
			// NeedsSendWeight compares against.
			systemWeightOnDevice = value.SystemWeightParams;
			if (command?.Type == CommandType.SetSystemWeight)
			{
				command.InvokeSuccessAction();
			}
		}
	}

	protected override bool CheckState()
	{
		// Readiness depends only on the read subscription, not on the write characteristic.
		return readCharacteristicSubscribed;
	}

	private bool NeedsSendWeight(SystemWeightParams actual, SystemWeightParams newValue)
	{
		// Example: suppose the last write was at 100 s and the same weight comes again. At 105 s,
		// 110 < 105 is false, so no write happens. At 111 s, 110 < 111 is true, so it is
		// rewritten.
		return !object.Equals(actual, newValue) || weightSend + WeightSendInterval < Clock.Now;
	}

	private bool SendSetSystemWeight(Command command, BleCharacteristicInfo characteristic, SystemWeightParams systemWeightParams)
	{
		if (NeedsSendWeight(systemWeightOnDevice, systemWeightParams))
		{
			// Written without response; the callback records the write time in weightSend, which
			// restarts the resend interval.
			return WriteCharacteristic(characteristic, StagesFactory.SetSystemWeightPacket(systemWeightParams), BleCharacteristicWriteType.WriteWithoutResponse, delegate
			{
				weightSend = Clock.Now;
				if (Debug)
				{
					Log.Debug("[{Device}] Send weight: {Response}", characteristic.ToLogObject(), systemWeightParams.ByteData.ToHexString());
				}
			});
		}
		// This is reached only when no write is needed: the command is completed at once and
		// counts as sent.
		RemoveAndInvokeCommandSuccess(command, characteristic);
		return true;
	}
}
