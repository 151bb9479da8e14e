/*
 * Drives an Elite trainer's resistance over BLE. Discovery maps the weight and brake
 * characteristics to the commands they support. Each command is then routed to its characteristic
 * and compared with the last value the device acknowledged, and it is written only when that value
 * differs. A simulation command first sends the system weight built from settings whenever that
 * weight differs from the cached one, and it continues only from that command's success callback.
 * A successful power write clears the cached simulation state, and a successful simulation write
 * clears the cached power, so only the mode last written keeps a cached value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NLog;
using Sydenor.Backend.Device.Ble.Extension;
using Sydenor.Backend.Device.Ble.HwInterface;
using Sydenor.Backend.Device.Ble.Service;
using Sydenor.Backend.Device.Commands;
using Sydenor.Backend.Device.Logging;
using PeldaRia.Logging;

namespace Sydenor.Backend.Device.Ble.Elite
{
    public class EliteService : BleService
    {
        private static readonly ILogger Log = SydenorLogger.GetLogger();
        
        /// <summary>
        /// Both are assigned during discovery and stay null when the device lacks that
        /// characteristic. GetCharacteristicForCommandType hands them out, and CheckState requires
        /// only the brake one.
        /// </summary>
        private BleCharacteristicInfo eliteSystemWeightCharacteristic;
        private BleCharacteristicInfo eliteBreakCharacteristic;

        /// <summary>
        /// These hold the last values the device acknowledged, and they are set only inside write
        /// callbacks. They stay null until the first successful write, so the first comparison of
        /// each kind is against null.
        /// </summary>
        private SystemWeightParams systemWeightOnDevice;
        private PowerParams targetPowerOnDevice;
        private SimModeParams targetSimModeOnDevice;

        public EliteService(BleServiceInfo serviceInfo, IDeviceEnvironment settings, IBleHwInterface hwInterface, ServiceStateChanged serviceStateChanged, ServiceCapabilitiesUpdated serviceCapabilitiesUpdated) 
            : base(serviceInfo, settings, hwInterface, serviceStateChanged, serviceCapabilitiesUpdated)
        {
        }
        
        public override bool SendCommand(Command command)
        {
            // A null characteristic means the command can't be sent here. Nothing is written and
            // false is returned to the caller.
            var characteristic = CheckServiceCanSendCommand(command);
            if (characteristic == null)
            {
                return false;
            }
            
            switch (command.Type)
            {
                case CommandType.SetTargetPower:
                    // The command's int payload is wrapped in PowerParams, which clamps it to
                    // 0..4000 before SendTargetPower compares it and writes it.
                    return ProcessBasicCommand<int, PowerParams>(command, characteristic, power => new PowerParams(power), SendTargetPower);
                case CommandType.SetSimParameters:
                    // Simulation values are written only once the device's weight matches the
                    // weight built from current settings. A null cache never equals a new
                    // instance, so the first simulation command always sends the weight first.
                    if (NeedsSendWeight(systemWeightOnDevice, new SystemWeightParams(settings)))
                    {
                        // Recurses through this method with a nested SetSystemWeight command. Its
                        // status callback runs the simulation write on success, or passes the
                        // failure code to the original command. The returned bool says only
                        // whether the weight command was accepted.
                        return SendCommand(Commands.CommandFactory.SetSystemWeight(status =>
                        {
                            if (status.IsSuccess)
                            {
                                ProcessSimModeCommand(command, characteristic);
                            }
                            else
                            {
                                command.InvokeAction(status.ResponseCode);
                            }
                        }));
                    }
                    else
                    {
                        return ProcessSimModeCommand(command, characteristic);
                    }
                case CommandType.SetSystemWeight:
                    // SetSystemWeight carries no payload. Its parameters come entirely from
                    // settings at send time.
                    return ProcessBasicCommand(command, characteristic, () => new SystemWeightParams(settings), SendSetSystemWeight);
            }
            
            // Any command type not listed above falls through to the base service.
            return base.SendCommand(command);
        }

        /// <summary>
        /// This is reached both directly and from the weight command's success callback. It
        /// converts the command's SimModeParameters together with settings into SimModeParams for
        /// SendTargetSimulation.
        /// </summary>
        private bool ProcessSimModeCommand(Command command, BleCharacteristicInfo characteristic)
        {
            return ProcessBasicCommand<SimModeParameters, SimModeParams>(command, characteristic,
                simModeParams => new SimModeParams(simModeParams, settings), SendTargetSimulation);
        }
        
        protected override BleCharacteristicInfo GetCharacteristicForCommandType(CommandType type)
        {
            switch (type)
            {
                case CommandType.SetTargetPower:
                case CommandType.SetSimParameters:
                    return eliteBreakCharacteristic;
                case CommandType.SetSystemWeight:
                    return eliteSystemWeightCharacteristic;
            }

            return null;
        }

        /// <summary>
        /// Either characteristic may arrive first in the list. The weight check for
        /// SetSimParameters scans the whole list instead of relying on the field, so order does not
        /// matter.
        /// </summary>
        protected override void CharacteristicsDiscovered(BleResponse<List<BleCharacteristicInfo>> response)
        {
            response.Data.ForEach(characteristic =>
            {
                if (characteristic.MatchGuid(BleApi.Characteristics.EliteSystemWeight))
                {
                    AddSupportedCommand(CommandType.SetSystemWeight);
                    eliteSystemWeightCharacteristic = characteristic;
                }
                else if (characteristic.MatchGuid(BleApi.Characteristics.EliteBreak))
                {
                    AddSupportedCommand(CommandType.SetTargetPower);
                    // Simulation is advertised only when the weight characteristic is also
                    // present, because a simulation command may need to send the weight first.
                    if (response.Data.Any(info => info.MatchGuid(BleApi.Characteristics.EliteSystemWeight)))
                    {
                        AddSupportedCommand(CommandType.SetSimParameters);
                    }
                    eliteBreakCharacteristic = characteristic;
                }
            });

            // A device without the brake characteristic can't take any resistance command, so the
            // service is marked failed.
            if (eliteBreakCharacteristic == null)
            {
                State = ServiceState.Failed;
            }
        }
        
        protected override bool CheckState()
        {
            return eliteBreakCharacteristic != null;
        }

        /// <summary>
        /// The static Equals handles nulls. A null cache against a new value counts as different,
        /// which forces a send.
        /// </summary>
        private static bool NeedsSendWeight(SystemWeightParams actual, SystemWeightParams newValue)
        {
            return !Equals(actual, newValue);
        }

        private bool SendSetSystemWeight(Command command, BleCharacteristicInfo characteristic, SystemWeightParams systemWeightParams)
        {
            // An unchanged weight skips the write and completes the command at once.
            if (NeedsSendWeight(systemWeightOnDevice, systemWeightParams))
            {
                return WriteCharacteristic(characteristic, EliteFactory.SetSystemWeightPacket(systemWeightParams), BleCharacteristicWriteType.WriteWithResponse, (source, info, response) =>
                {
                    // The cache is updated before the pending command is matched, so even a
                    // mismatched completion records the new device weight.
                    systemWeightOnDevice = systemWeightParams;

                    // The pending command for this characteristic is removed only when a command
                    // was passed. Success is reported only when it is that same instance;
                    // otherwise a warning is logged.
                    var currentCommand = command != null ? GetAndRemoveCommand(characteristic)?.Command : null;
                    if (currentCommand != null && currentCommand == command)
                    {
                        command.InvokeSuccessAction();
                    }
                    else
                    {
                        Log.Once(this)?.Warn("{Name} Mismatch command send weight", nameof(EliteService));
                    }
                });
            }
            else
            {
                RemoveAndInvokeCommandSuccess(command, characteristic);
            }
            
            return true;
        }
        
        private bool SendTargetPower(Command command, BleCharacteristicInfo characteristic, PowerParams powerParams)
        {
            if (NeedsSendResistance(targetPowerOnDevice, powerParams))
            {
                // On success the power becomes the cached target and the simulation cache is
                // dropped. The applied power is then reported back to the command.
                return WriteControlResistance(characteristic, EliteFactory.SetPowerPacket(powerParams), (source, info, response) =>
                {
                    targetPowerOnDevice = powerParams;
                    targetSimModeOnDevice = null;
                    command.InvokeSuccessAction(targetPowerOnDevice?.Power);
                });
            }
            else
            {
                // The requested power equals the cached one, so the command completes without a
                // write and reports the cached power.
                RemoveAndInvokeCommandSuccess(command, characteristic, targetPowerOnDevice?.Power);
            }
            
            return true;
        }
        
        private bool SendTargetSimulation(Command command, BleCharacteristicInfo characteristic, SimModeParams simModeParams)
        {
            if (NeedsSendResistance(targetSimModeOnDevice, simModeParams))
            {
                // On success the simulation parameters become the cached target and the power
                // cache is cleared. The caller receives the slope and wind coefficient now cached.
                return WriteControlResistance(characteristic, EliteFactory.SetSimPacket(simModeParams), (source, info, response) =>
                {
                    targetPowerOnDevice = null;
                    targetSimModeOnDevice = simModeParams;
                    command.InvokeSuccessAction(SimModeParamsOnDevice());
                });
            }
            else
            {
                RemoveAndInvokeCommandSuccess(command, characteristic, SimModeParamsOnDevice());
            }
            
            return true;
        }

        /// <summary>
        /// Rebuilds the public SimModeParameters from the cached slope and wind resistance
        /// coefficient for reporting to callers.
        /// </summary>
        private SimModeParameters SimModeParamsOnDevice()
        {
            return new SimModeParameters(targetSimModeOnDevice.Slope, targetSimModeOnDevice.WindResistanceCoefficient);
        }
    }
}
