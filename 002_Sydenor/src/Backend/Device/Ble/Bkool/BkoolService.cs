/*
 * Drives a BLE smart trainer through three custom characteristics: status, magnitude and command.
 * Discovery must find all three; then notifications are subscribed on each, and enabling command
 * notifications triggers an initial zero basic resistance write, and CheckState reports ready only
 * after every step succeeds. Power and simulation commands go to the command characteristic, first
 * preceded by a user configuration packet when the device flagged a weight request and the
 * configuration changed. Caches of what was last written let repeated commands skip writes, and
 * power and simulation mode each clear the other's cache. Magnitude notifications feed power,
 * speed and cadence.
 */
using System.Collections.Generic;
using NLog;
using Sydenor.Backend.Device.Ant.FitnessEquipment;
using Sydenor.Backend.Device.Ble.HwInterface;
using Sydenor.Backend.Device.Ble.Service;
using Sydenor.Backend.Device.Commands;
using Sydenor.UI.Device;
using PeldaRia.Logging;
using PeldaRia.Utils;

namespace Sydenor.Backend.Device.Ble.Bkool
{
    public class BkoolService : BleService
    {
        /// <summary>
        /// Set from outside the class; when true and simulation mode is active, reported power is
        /// recalculated from speed, weight and slope in OnMagnitudeNotification.
        /// </summary>
        internal bool PowerAdjustmentAllowed { get; set; }

        private static readonly ILogger Log = SydenorLogger.GetLogger();

        private BleCharacteristicInfo commandChar;

        private BleCharacteristicInfo statusChar;

        private BleCharacteristicInfo magnitudeChar;

        /// <summary>
        /// Set by status notifications and cleared as soon as a user configuration write is
        /// started.
        /// </summary>
        private bool userWeightNeeded;

        /// <summary>
        /// Becomes true only after the initial zero basic resistance write succeeds, and CheckState
        /// waits on it.
        /// </summary>
        private bool basicResistanceSent;

        /// <summary>
        /// True after a simulation command completes and false after a power command; it decides
        /// whether magnitude power is adjusted.
        /// </summary>
        private bool simParamsActive;

        private bool isStatusNotificationSubscribed;

        private bool isMagnitudeNotificationSubscribed;

        private bool isCommandNotificationSubscribed;

        /// <summary>
        /// Last user configuration written to the device, or null if none has been written; it is
        /// used for comparison and as the weight source for power adjustment.
        /// </summary>
        private UserConfigurationParams userConfigurationOnDevice;

        /// <summary>
        /// Last power target confirmed by a write callback; it is cleared whenever user
        /// configuration or simulation parameters are written, so the next power command is resent.
        /// </summary>
        private PowerParams targetPowerOnDevice;

        /// <summary>
        /// Last slope and wind written; each part is updated on its own as its write completes, so
        /// one part can be null while the other is set.
        /// </summary>
        private ComposedParams<TrackParams, WindParams> targetSimParamsOnDevice;

        public BkoolService(
            BleServiceInfo serviceInfo,
            IDeviceEnvironment settings,
            IBleHwInterface hwInterface,
            ServiceStateChanged serviceStateChanged,
            ServiceCapabilitiesUpdated serviceCapabilitiesUpdated) : base(
            serviceInfo,
            settings,
            hwInterface,
            serviceStateChanged,
            serviceCapabilitiesUpdated)
        {
            // Both command types are registered in one call by combining the flags.
            AddSupportedCommand(CommandType.SetTargetPower | CommandType.SetSimParameters);

            // Capabilities are registered up front and checked again on every magnitude
            // notification.
            CheckAndAddCapabilities(SydenorAttribute.Power, DeviceSourceType.CyclingPower);
            CheckAndAddCapabilities(SydenorAttribute.Speed, DeviceSourceType.CyclingSpeedToPower);
            CheckAndAddCapabilities(SydenorAttribute.Cadence, DeviceSourceType.CyclingCadence);
        }

        /// <summary>
        /// Returns true only when the device has asked for user weight and the configuration built
        /// from settings differs from the one last written. The warning is logged on every call
        /// while the request is pending, even when the answer is false.
        /// </summary>
        private bool NeedSendUserConfigurationParams()
        {
            if (!userWeightNeeded)
            {
                return false;
            }

            Log.Warn("[Bkool] Cannot control resistance because device requests user weight");
            return !(CreateUserConfigurationParams().Equals(userConfigurationOnDevice));
        }

        protected override void CharacteristicsDiscovered(BleResponse<List<BleCharacteristicInfo>> response)
        {
            // Each characteristic is matched by GUID; unmatched ones are ignored, and a later
            // match for the same GUID overwrites an earlier one.
            response.Data.ForEach(characteristic =>
                {
                    if (characteristic.MatchGuid(BleApi.Characteristics.BkoolCommand))
                    {
                        commandChar = characteristic;
                    }
                    else if (characteristic.MatchGuid(BleApi.Characteristics.BkoolStatus))
                    {
                        statusChar = characteristic;
                    }
                    else if (characteristic.MatchGuid(BleApi.Characteristics.BkoolMagnitude))
                    {
                        magnitudeChar = characteristic;
                    }
                });

            // Missing any of the three marks the service Failed and skips all subscriptions.
            if (commandChar == null || statusChar == null || magnitudeChar == null)
            {
                Log.Warn("[Bkool] Not all required characteristics found, service failed");
                State = ServiceState.Failed;
                return;
            }

            // Each subscription reports back through its own enabled handler, which sets the
            // matching flag that CheckState requires.
            SubscribeCharacteristic(statusChar, OnStatusNotificationEnabled, OnStatusNotification);
            SubscribeCharacteristic(magnitudeChar, OnMagnitudeNotificationEnabled, OnMagnitudeNotification);
            SubscribeCharacteristic(commandChar, OnCommandNotificationEnabled, OnCommandNotification);

            CheckAndSetState();
        }

        /// <summary>
        /// Both supported commands go to the command characteristic, and any other type yields
        /// null.
        /// </summary>
        protected override BleCharacteristicInfo GetCharacteristicForCommandType(CommandType type)
        {
            switch (type)
            {
                case CommandType.SetTargetPower:
                case CommandType.SetSimParameters:
                    return commandChar;
            }

            return null;
        }

        public override bool SendCommand(Command command)
        {
            BleCharacteristicInfo characteristicInfo = CheckServiceCanSendCommand(command);

            // A null characteristic means the command cannot be sent through this service, so
            // false is returned without writing.
            if (characteristicInfo == null)
            {
                return false;
            }

            switch (command.Type)
            {
                case CommandType.SetTargetPower:
{
    // The integer payload is wrapped in PowerParams before SendTargetPower runs.
    return ProcessBasicCommand<int, PowerParams>(
        command,
        characteristicInfo,
        power => new PowerParams(power),
        SendTargetPower);
}

                case CommandType.SetSimParameters:
{
    // The simulation payload is split into a track part carrying slope and a wind part, both built
    // with the device settings.
    return ProcessBasicCommand<SimModeParameters, ComposedParams<TrackParams, WindParams>>(
        command,
        characteristicInfo,
        simParams => new ComposedParams<TrackParams, WindParams>(
            new TrackParams(simParams, settings),
            new WindParams(simParams, settings)),
        SendSimParams);
}
            }

            // Other command types fall through to the base implementation.
            return base.SendCommand(command);
        }

        /// <summary>
        /// Returns whether the first write started, not whether the power target was applied;
        /// success is reported later through RemoveAndInvokeCommandSuccess.
        /// </summary>
        private bool SendTargetPower(Command command, BleCharacteristicInfo characteristic, PowerParams powerParams)
        {
            // A pending weight request is served first: the configuration packet is written, and
            // its callback clears both target caches and calls this method again so the power
            // packet follows.
            if (NeedSendUserConfigurationParams())
            {
                var packetData = BkoolFactory.CreateUserConfigurationPacket(
                    new UserConfigurationParams(CreateUserConfigurationParams().ByteData));
                // Cleared before the write so the recursive call does not send the configuration
                // again.
                userWeightNeeded = false;
                return WriteCharacteristic(
                    characteristic,
                    packetData,
                    BleCharacteristicWriteType.WriteWithoutResponse,
                    (source, info, response) =>
                    {
                        userConfigurationOnDevice = CreateUserConfigurationParams();
                        targetPowerOnDevice = null;
                        targetSimParamsOnDevice = null;
                        SendTargetPower(command, characteristic, powerParams);
                    });
            }

            if (NeedsSendResistance(targetPowerOnDevice, powerParams))
            {
                // Writing power ends simulation mode and drops the cached simulation parameters
                // once the write callback runs.
                return WriteControlResistance(
                    characteristic,
                    BkoolFactory.CreatePowerPacket(powerParams),
                    BleCharacteristicWriteType.WriteWithoutResponse,
                    (source, info, response) =>
                    {
                        targetPowerOnDevice = powerParams;
                        simParamsActive = false;
                        targetSimParamsOnDevice = null;
                        RemoveAndInvokeCommandSuccess(command, characteristic, targetPowerOnDevice.Power);
                    });
            }

            // No write was needed, so success is reported at once with the cached power target.
            RemoveAndInvokeCommandSuccess(command, characteristic, targetPowerOnDevice.Power);
            simParamsActive = false;
            return true;
        }

        private UserConfigurationParams CreateUserConfigurationParams()
        {
            return new UserConfigurationParams(settings);
        }

        /// <summary>
        /// Sends slope and wind as separate packets, one per call. Example: if both differ from the
        /// cache, the first call writes slope, and its callback stores it and calls again; the
        /// second call skips slope and writes wind, and its callback reports success. The returned
        /// bool only says whether the current write started.
        /// </summary>
        private bool SendSimParams(
            Command command,
            BleCharacteristicInfo characteristic,
            ComposedParams<TrackParams, WindParams> simModeParams)
        {
            var slopeParams = simModeParams.Param1;
            var windParams = simModeParams.Param2;
            // Same user configuration step as in SendTargetPower, after which the whole simulation
            // command is retried.
            if (NeedSendUserConfigurationParams())
            {
                byte[] packetData = BkoolFactory.CreateUserConfigurationPacket(new UserConfigurationParams(
                    CreateUserConfigurationParams().ByteData));
                userWeightNeeded = false;
                return WriteCharacteristic(
                    characteristic,
                    packetData,
                    BleCharacteristicWriteType.WriteWithoutResponse,
                    (source, info, response) =>
                    {
                        userConfigurationOnDevice = CreateUserConfigurationParams();
                        targetPowerOnDevice = null;
                        targetSimParamsOnDevice = null;
                        SendSimParams(command, characteristic, simModeParams);
                    });
            }

            if (NeedsSendResistance(targetSimParamsOnDevice?.Param1, slopeParams))
            {
                var packet = BkoolFactory.CreateSlopePacket(slopeParams);
                if (Log.IsDebugEnabled)
                {
                    Log.Debug("[Bkool] Sending slope params: {0}", packet.ToHexString());
                }

                return WriteControlResistance(
                    characteristic,
                    packet,
                    BleCharacteristicWriteType.WriteWithoutResponse,
                    (source, info, response) =>
                    {
                        targetPowerOnDevice = null;
                        // Stores the new slope but keeps the previous wind, so the next call still
                        // compares wind against what the device last received.
                        targetSimParamsOnDevice = new ComposedParams<TrackParams, WindParams>(
                            slopeParams,
                            targetSimParamsOnDevice?.Param2);
                        SendSimParams(command, characteristic, simModeParams);
                    });
            }

            if (NeedsSendResistance(targetSimParamsOnDevice?.Param2, windParams))
            {
                var packet = BkoolFactory.CreateWindPacket(windParams);
                if (Log.IsDebugEnabled)
                {
                    Log.Debug("[Bkool] Sending wind params: {0}", packet.ToHexString());
                }

                return WriteControlResistance(
                    characteristic,
                    packet,
                    BleCharacteristicWriteType.WriteWithoutResponse,
                    (source, info, response) =>
                    {
                        targetPowerOnDevice = null;
                        // Wind completes the command: slope is kept from the first step,
                        // simulation mode turns on and success carries the combined values.
                        targetSimParamsOnDevice = new ComposedParams<TrackParams, WindParams>(
                            targetSimParamsOnDevice?.Param1,
                            windParams);
                        simParamsActive = true;
                        RemoveAndInvokeCommandSuccess(command, characteristic, SimModeParamsOnDevice());
                    });
            }

            // Nothing needed writing, so success is reported from the cached parameters.
            RemoveAndInvokeCommandSuccess(command, characteristic, SimModeParamsOnDevice());
            simParamsActive = true;
            return true;
        }

        /// <summary>
        /// Reads both cached parts, so slope and wind must both have been stored already.
        /// </summary>
        private SimModeParameters SimModeParamsOnDevice()
        {
            return new SimModeParameters(
                targetSimParamsOnDevice.Param1.Slope,
                targetSimParamsOnDevice.Param2.Cw);
        }

        private void OnStatusNotification(
            IBleHwInterface hw,
            BleCharacteristicInfo characteristic,
            BleResponse<byte[]> response)
        {
            // The payload is parsed as a user weight request, and a failed check leaves the flag
            // unchanged.
            if (CheckCharacteristicResponse(
                    characteristic,
                    response,
                    (info, bleResponse) => new BkoolUserWeightRequestValue(bleResponse.Data),
                    out BkoolUserWeightRequestValue result) != CommandResponseCode.Success)
            {
                return;
            }

            // The flag is acted on only by the next power or simulation command, not here.
            userWeightNeeded = result.UserWeightNeeded;

            if (userWeightNeeded)
            {
                Log.Info("[Bkool] Device requests user weight. A weight command must be sent.");
            }
        }

        private void OnMagnitudeNotification(
            IBleHwInterface hw,
            BleCharacteristicInfo characteristic,
            BleResponse<byte[]> response)
        {
            if (CheckCharacteristicResponse(
                    characteristic,
                    response,
                    (info, bleResponse) => new BkoolMagnitudeValue(bleResponse.Data),
                    out BkoolMagnitudeValue result) != CommandResponseCode.Success)
            {
                return;
            }

            int power;
            // Adjustment applies only in simulation mode with PowerAdjustmentAllowed set. Slope
            // defaults to 0 when none is cached, and weight comes from the configuration last
            // written, or from current settings if none was written.
            if (simParamsActive && PowerAdjustmentAllowed)
            {
                double slope = 0;
                if (targetSimParamsOnDevice != null && targetSimParamsOnDevice.Param1 != null)
                {
                    slope = targetSimParamsOnDevice.Param1.Slope;
                }

                var userConfigurationParams = userConfigurationOnDevice ?? CreateUserConfigurationParams();

                power = BkoolUtils.AdjustPowerOutput(result.Power, result.Speed, userConfigurationParams.UserWeight.Value, slope);
            }
            else
            {
                power = result.Power;
            }

            // Each reading re-registers its capability before its value is recorded.
            CheckAndAddCapabilities(SydenorAttribute.Power, DeviceSourceType.CyclingPower);
            RecordValue(SydenorAttribute.Power, power);

            CheckAndAddCapabilities(SydenorAttribute.Speed, DeviceSourceType.CyclingSpeedToPower);
            RecordValue(SydenorAttribute.Speed, result.Speed);

            CheckAndAddCapabilities(SydenorAttribute.Cadence, DeviceSourceType.CyclingCadence);
            RecordValue(SydenorAttribute.Cadence, result.Cadence);
        }

        private void OnCommandNotification(
            IBleHwInterface hw,
            BleCharacteristicInfo characteristic,
            BleResponse<byte[]> response)
        {
            // Command notifications are only logged; no command response is processed here.
            if (!response.IsSuccess)
            {
                Log.Warn("[Bkool] Command notification failed");
                return;
            }

            Log.Info($"[Bkool] Unhandled command received for characteristic: {characteristic.Id}");
        }

        private void OnStatusNotificationEnabled(
            IBleHwInterface hw,
            BleCharacteristicInfo characteristic,
            BleResponse response)
        {
            Log.Info($"Status notifications enabled for characteristic: {characteristic.Id}");
            // The flag is set only on success, so a failed subscription leaves the service not
            // ready, though the log line above is written either way.
            if (response.IsSuccess)
            {
                isStatusNotificationSubscribed = true;
                CheckAndSetState();
            }
        }

        private void OnMagnitudeNotificationEnabled(
            IBleHwInterface hw,
            BleCharacteristicInfo characteristic,
            BleResponse response)
        {
            Log.Info($"Magnitude notifications enabled for characteristic: {characteristic.Id}");
            if (response.IsSuccess)
            {
                // As with status, only a successful subscription counts toward readiness.
                isMagnitudeNotificationSubscribed = true;
                CheckAndSetState();
            }
        }

        private void OnCommandNotificationEnabled(
            IBleHwInterface hw,
            BleCharacteristicInfo characteristic,
            BleResponse response)
        {
            Log.Info($"Command notifications enabled for characteristic: {characteristic.Id}");
            if (response.IsSuccess)
            {
                // With command notifications on, a basic resistance of 0 is written, and readiness
                // waits for that write's success callback.
                isCommandNotificationSubscribed = true;

                byte[] packetData = BkoolFactory.CreateBasicResistancePacket(new BasicResistanceParams(0));
                if (!WriteCharacteristic(
                        characteristic,
                        packetData,
                        BleCharacteristicWriteType.WriteWithoutResponse,
                        (hw2, info, resp) =>
                        {
                            if (resp.IsSuccess)
                            {
                                basicResistanceSent = true;
                                CheckAndSetState();
                            }
                            else
                            {
                                Log.Warn("[Bkool] Failed to send initial basic resistance packet");
                            }
                        }))
                {
                    // If the write cannot start, basicResistanceSent stays false and CheckState
                    // keeps returning false.
                    Log.Warn("[Bkool] Failed to initiate write for basic resistance packet");
                }
            }
        }

        /// <summary>
        /// Ready means all three characteristics were found, all three notifications were enabled
        /// and the initial basic resistance write succeeded.
        /// </summary>
        protected override bool CheckState()
        {
            return commandChar != null
                   && statusChar != null
                   && magnitudeChar != null
                   && isStatusNotificationSubscribed
                   && isMagnitudeNotificationSubscribed
                   && isCommandNotificationSubscribed
                   && basicResistanceSent;
        }
    }
}
