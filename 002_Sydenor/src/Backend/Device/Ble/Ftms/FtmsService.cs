/*
 * Readiness comes from three answers that can arrive in any order: the indoor bike data
 * subscription, the Fitness Machine Feature read, and the control point's reply to the control
 * request. CheckState waits for all three but drops the last when there is no usable control
 * point. AddTrainerCommands runs after both the feature read and the control reply, and only the
 * later of the two adds commands. Power and simulation requests are skipped when they repeat the
 * last target sent, and any failed control point answer clears that memory so the next target is
 * written again.
 */
using System.Collections.Generic;
using System.Linq;
using NLog;
using Sydenor.Backend.Device.Ble.HwInterface;
using Sydenor.Backend.Device.Ble.Service;
using Sydenor.Backend.Device.Commands;
using Sydenor.Backend.Device.Logging;
using Sydenor.Backend.Settings;
using PeldaRia.Logging;
using PeldaRia.Utils;

namespace Sydenor.Backend.Device.Ble.Ftms
{
    /// <summary>
    /// Fitness Machine service of a smart trainer. It reports the indoor bike data and drives the
    /// trainer through the control point: once the control point's indications are on, it asks for
    /// control, as the standard wants before any other request, and it is ready when the trainer
    /// has answered. With control granted it takes the targets the Fitness Machine Feature offers
    /// (power, simulation) and start, pause, resume and stop; each request waits for the control
    /// point's answer.
    /// </summary>
    public class FtmsService : BleService
    {
        private static readonly ILogger Log = SydenorLogger.GetLogger();

        /// <summary>
        /// These are the first bytes written to the control point. Stop and Pause are the parameter
        /// byte that follows StopOrPauseOpCode.
        /// </summary>
        private const byte RequestControlOpCode = 0x00;
        private const byte StartOrResumeOpCode = 0x07;
        private const byte StopOrPauseOpCode = 0x08;
        private const byte Stop = 0x01;
        private const byte Pause = 0x02;
        /// <summary>
        /// Bits of the target setting features word: bit 3 has the value 8 and bit 13 has the value
        /// 8192.
        /// </summary>
        private const uint PowerTargetSupported = 1 << 3;
        private const uint SimulationSupported = 1 << 13;

        /// <summary>
        /// Null when the trainer has no control point or its indications could not be turned on.
        /// GetCharacteristicForCommandType and CheckState both depend on this.
        /// </summary>
        private BleCharacteristicInfo controlPoint;
        private bool dataSubscribed;
        private bool featuresRead;
        private bool controlAnswered;
        private bool controlGranted;
        /// <summary>
        /// Stays 0 when the feature is absent or too short, so no target commands are added.
        /// </summary>
        private uint targetSettingFeatures;
        /// <summary>
        /// The last target written and not since replaced or cleared. Null means the next request
        /// is always written.
        /// </summary>
        private PowerParams targetPowerOnDevice;
        private SlopeParams slopeOnDevice;

        internal FtmsService(BleServiceInfo service, IDeviceEnvironment settings, IBleHwInterface hwInterface,
            ServiceStateChanged serviceStateChanged, ServiceCapabilitiesUpdated serviceCapabilitiesUpdated)
            : base(service, settings, hwInterface, serviceStateChanged, serviceCapabilitiesUpdated)
        {
            CheckAndAddCapabilities(SydenorAttribute.Power, DeviceSourceType.CyclingPower, false);
            CheckAndAddCapabilities(SydenorAttribute.Cadence, DeviceSourceType.CyclingCadence, false);
            CheckAndAddCapabilities(SydenorAttribute.None, DeviceSourceType.CyclingControllable, false);
        }

        /// <summary>
        /// Verbose parameter logging needs both the debug log level and the app setting.
        /// </summary>
        private static bool Debug => Log.IsDebugEnabled && AppConfig.DebugBleFtms;

        /// <summary>
        /// Example: with data subscribed and features read but the control reply pending, the
        /// service is not ready. Had the control point subscription failed, controlPoint would be
        /// null and the service would be ready.
        /// </summary>
        protected override bool CheckState() => dataSubscribed && featuresRead && (controlPoint == null || controlAnswered);

        protected override void CharacteristicsDiscovered(BleResponse<List<BleCharacteristicInfo>> response)
        {
            // Indoor bike data is the only source of samples, so without it the service fails.
            if (!response.Data.Any(c => c.MatchGuid(BleApi.Characteristics.IndoorBikeData)))
            {
                State = ServiceState.Failed;
                return;
            }

            // The feature is mandatory; a trainer without it offers no targets.
            featuresRead = !response.Data.Any(c => c.MatchGuid(BleApi.Characteristics.FitnessMachineFeature));
            // Each characteristic starts its own request, and their answers come back
            // independently.
            response.Data.ForEach(characteristic =>
            {
                if (characteristic.MatchGuid(BleApi.Characteristics.IndoorBikeData))
                {
                    SubscribeCharacteristic(characteristic, (_, _, subscribed) =>
                    {
                        dataSubscribed = subscribed.IsSuccess;
                        if (!subscribed.IsSuccess)
                        {
                            State = ServiceState.Failed;
                        }

                        CheckAndSetState();
                    }, IndoorBikeDataRead);
                }
                else if (characteristic.MatchGuid(BleApi.Characteristics.FitnessMachineFeature))
                {
                    ReadCharacteristic(characteristic, FeatureRead);
                }
                else if (characteristic.MatchGuid(BleApi.Characteristics.FitnessMachineControlPoint))
                {
                    controlPoint = characteristic;
                    // Indications go to ControlPointIndicated. The subscription's answer goes to
                    // ControlPointSubscribed, which then asks for control.
                    SubscribeCharacteristic(characteristic, ControlPointSubscribed, ControlPointIndicated);
                }
            });
        }

        protected override BleCharacteristicInfo GetCharacteristicForCommandType(CommandType type) => controlPoint;

        public override bool SendCommand(Command command)
        {
            // A null characteristic makes the command fail without anything being written.
            var characteristic = CheckServiceCanSendCommand(command);
            if (characteristic == null)
            {
                return false;
            }

            switch (command.Type)
            {
                case CommandType.SetTargetPower:
                    // The int parameter becomes PowerParams before SendTargetPower compares it
                    // with the last target and writes it.
                    return ProcessBasicCommand<int, PowerParams>(command, characteristic, power => new PowerParams(power), SendTargetPower);
                case CommandType.SetSimParameters:
                    return ProcessBasicCommand<SimModeParameters, SlopeParams>(command, characteristic,
                        parameters => new SlopeParams(parameters, settings), SendSlope);
                case CommandType.StartTraining:
                case CommandType.ResumeTraining:
                    // Start and resume share one op code and send no parameter.
                    return ProcessBasicCommand(command, characteristic, c => WriteRequest(c, command, new[] { StartOrResumeOpCode }));
                case CommandType.PauseTraining:
                    return ProcessBasicCommand(command, characteristic, c => WriteRequest(c, command, new[] { StopOrPauseOpCode, Pause }));
                case CommandType.StopTraining:
                    return ProcessBasicCommand(command, characteristic, c => WriteRequest(c, command, new[] { StopOrPauseOpCode, Stop }));
            }

            return base.SendCommand(command);
        }

        private bool SendTargetPower(Command command, BleCharacteristicInfo characteristic, PowerParams powerParams)
        {
            // When NeedsSendResistance finds no write is needed, the command completes at once as
            // a success.
            if (!NeedsSendResistance(targetPowerOnDevice, powerParams))
            {
                RemoveAndInvokeCommandSuccess(command, characteristic);
                return true;
            }

            if (Debug)
            {
                Log.Debug("[{Service}] {Params}", ServiceInfo.ToLogObject(), powerParams.ToLogString());
            }

            // Power and simulation replace each other on the trainer.
            targetPowerOnDevice = powerParams;
            slopeOnDevice = null;
            // The stored target is updated before the trainer answers. If the trainer rejects the
            // request, ControlPointIndicated clears it again.
            return WriteRequest(characteristic, command, powerParams.ByteData);
        }

        private bool SendSlope(Command command, BleCharacteristicInfo characteristic, SlopeParams slopeParams)
        {
            if (!NeedsSendResistance(slopeOnDevice, slopeParams))
            {
                RemoveAndInvokeCommandSuccess(command, characteristic);
                return true;
            }

            if (Debug)
            {
                Log.Debug("[{Service}] {Params}", ServiceInfo.ToLogObject(), slopeParams.ToLogString());
            }

            slopeOnDevice = slopeParams;
            // The power target is cleared so that a later power request is written even if it
            // matches the old one.
            targetPowerOnDevice = null;
            return WriteRequest(characteristic, command, slopeParams.ByteData);
        }

        /// <summary>
        /// A write the radio refuses fails the waiting command; otherwise the control point's answer
        /// settles it.
        /// </summary>
        private bool WriteRequest(BleCharacteristicInfo characteristic, Command command, byte[] data) =>
            WriteCharacteristic(characteristic, data, BleCharacteristicWriteType.WriteWithResponse, (_, _, wrote) =>
            {
                // Only a write the radio refuses is handled here; after a successful write the
                // command still waits for the indication.
                if (!wrote.IsSuccess)
                {
                    GetAndRemoveCommand(characteristic, command.Type)?.Command.InvokeAction(CommandResponseCode.OperationFailed);
                }
            });

        private void ControlPointSubscribed(IBleHwInterface source, BleCharacteristicInfo characteristic, BleResponse response)
        {
            if (!response.IsSuccess)
            {
                // Without indications no request would be answered: the trainer is only read.
                controlPoint = null;
                // The state is checked again because CheckState now ignores the control reply.
                CheckAndSetState();
                return;
            }

            // An internal command whose callback records the control answer. It goes through
            // ProcessBasicCommand like user commands, so its answer arrives through
            // ControlPointIndicated.
            var request = new Command(CommandType.RequestFtmsControl, null, (status, _) =>
            {
                controlAnswered = true;
                // A refusal still sets controlAnswered, so the service becomes ready as a trainer
                // that is only read.
                controlGranted = status.IsSuccess;
                if (!controlGranted)
                {
                    Log.Warn("[{Service}] The trainer gives no control: {Code}", ServiceInfo.ToLogObject(), status.ResponseCode);
                }

                AddTrainerCommands();
                CheckAndSetState();
            });
            ProcessBasicCommand(request, characteristic, c => WriteRequest(c, request, new[] { RequestControlOpCode }));
        }

        private void ControlPointIndicated(IBleHwInterface source, BleCharacteristicInfo characteristic, BleResponse<byte[]> response)
        {
            var code = CheckCharacteristicResponse(characteristic, response, (_, r) => new ControlPointResponseValue(r.Data), out var value);
            // Data that cannot be parsed is dropped, and any waiting command keeps waiting.
            if (value == null)
            {
                return;
            }

            if (code != CommandResponseCode.Success)
            {
                // What the trainer holds is no longer known, so the next target is sent again.
                targetPowerOnDevice = null;
                slopeOnDevice = null;
                Log.Warn("[{Service}] Control point request {OpCode} answered {Result}", ServiceInfo.ToLogObject(), value.RequestOpCode, value.Result);
            }

            // The result code, success or not, completes the command waiting on the control point.
            GetAndRemoveCommand(characteristic)?.Command.InvokeAction(code);
            InvokeCharacteristicChanged(value);
        }

        private void FeatureRead(IBleHwInterface source, BleCharacteristicInfo characteristic, BleResponse<byte[]> response)
        {
            // Fitness machine features (4 bytes), then target setting features (4 bytes).
            if (response.IsSuccess && response.Data is { Length: >= 8 })
            {
                // Bytes 4 to 7. For example, a word of 8200 has bits 3 and 13 set, which adds both
                // power and simulation.
                targetSettingFeatures = response.Data.ToUInt32(4);
            }

            featuresRead = true;
            AddTrainerCommands();
            CheckAndSetState();
        }

        private void AddTrainerCommands()
        {
            // Called after the feature read and after the control answer; only the call that finds
            // both done adds commands.
            if (!featuresRead || !controlGranted)
            {
                return;
            }

            AddSupportedCommand(CommandType.TrainingController);
            if ((targetSettingFeatures & PowerTargetSupported) != 0)
            {
                AddSupportedCommand(CommandType.SetTargetPower);
            }

            if ((targetSettingFeatures & SimulationSupported) != 0)
            {
                AddSupportedCommand(CommandType.SetSimParameters);
            }
        }

        private void IndoorBikeDataRead(IBleHwInterface source, BleCharacteristicInfo characteristic, BleResponse<byte[]> response)
        {
            if (CheckCharacteristicResponse(characteristic, response, (_, r) => new IndoorBikeDataValue(r.Data), out var value) != CommandResponseCode.Success)
            {
                return;
            }

            if (value.Power != null)
            {
                RecordValue(SydenorAttribute.Power, value.Power.Value);
            }

            if (value.Cadence != null)
            {
                RecordValue(SydenorAttribute.Cadence, value.Cadence.Value);
            }

            if (value.Speed != null)
            {
                // Speed arrives in km/h and samples are in m/s, so 36 km/h becomes 10.
                RecordValue(SydenorAttribute.Speed, value.Speed.Value / 3.6);
            }

            if (value.HeartRate != null)
            {
                RecordValue(SydenorAttribute.HeartRate, value.HeartRate.Value);
            }

            InvokeCharacteristicChanged(value);
        }
    }
}
