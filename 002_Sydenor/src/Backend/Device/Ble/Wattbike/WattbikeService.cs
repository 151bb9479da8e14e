using System;
using System.Collections.Generic;
using System.Linq;
using NLog;
using Sydenor.Backend.Device.Commands;
using Sydenor.Backend.Device.Ble.Service;
using Sydenor.Backend.Device.Ble.HwInterface;
using Sydenor.Backend.Device.Logging;
using Sydenor.Backend.Device.Shifting;
using PeldaRia.Logging;
using PeldaRia.Utils;
using Sydenor.Backend.Settings;

namespace Sydenor.Backend.Device.Ble.Wattbike
{
    /// <summary>
    /// Drives one bike through a single write channel for commands and a single notify channel for
    /// replies and shifter events; commands are accepted only after the init packet is confirmed.
    /// </summary>
    public class WattbikeService : BleService, IShiftingIndicator
    {
        /// <summary>
        /// Logger used by the service.
        /// </summary>
        private static readonly ILogger Log = SydenorLogger.GetLogger();

        /// <summary>
        /// Returns <c>true</c> if debug logging of Wattbike communication is enabled, <c>false</c> otherwise.
        /// </summary>
        private static bool Debug => Log.IsDebugEnabled && AppConfig.DebugBleWattbike;

        /// <summary>
        /// Returns the current gear.
        /// </summary>
        public GearIndicator CurrentGearIndicator { get; private set; }
        /// <summary>
        /// Returns the current shifting type used by running service instance.
        /// </summary>
        public ShiftingType ShiftingType { get; }

        /// <summary>
        /// Proxy callback invoked when the current gear is changed.
        /// </summary>
        public event Action<GearIndicator, GearIndicator> CurrentGearChanged;
        /// <summary>
        /// Proxy callback invoked when a shifter event is received from the bike.
        /// </summary>
        public event Action<ShifterEvent> ShifterEventReceived;

        /// <summary>
        /// Stored reference to the characteristic used to write commands.
        /// </summary>
        private BleCharacteristicInfo writeCharacteristic;

        /// <summary>
        /// Stored reference to the characteristic used to read shifter events.
        /// </summary>
        private BleCharacteristicInfo readCharacteristic;

        /// <summary>
        /// Wattbike model for service instance.
        /// </summary>
        private readonly WattbikeModel wattbikeModel;
        /// <summary>
        /// Tracking system weight set on the trainer.
        /// </summary>
        private SystemWeightParams systemWeightOnDevice;
        /// <summary>
        /// The flag which indicates if the device has been initialized.
        /// </summary>
        private bool initialized;
        /// <summary>
        /// The flag which indicates if the device is in Erg mode.
        /// </summary>
        private bool inErgMode;
        /// <summary>
        /// The flag which indicates if the device is in Sim mode.
        /// </summary>
        private bool inSimMode;

        /// <summary>
        /// Constructs Wattbike service.
        /// </summary>
        /// <param name="serviceInfo">The service info containing information about underlaying device.</param>
        /// <param name="settings">The settings to be used.</param>
        /// <param name="hwInterface">The hwInterface to be used.</param>
        /// <param name="serviceStateChanged">The callback which is invoked in order to propagate the service state update.</param>
        /// <param name="serviceCapabilitiesUpdated">The callback which is invoked in order to propagate the service capabilities update.</param>
        public WattbikeService(BleServiceInfo serviceInfo, IDeviceEnvironment settings, IBleHwInterface hwInterface, ServiceStateChanged serviceStateChanged, ServiceCapabilitiesUpdated serviceCapabilitiesUpdated)
            : base(serviceInfo, settings, hwInterface, serviceStateChanged, serviceCapabilitiesUpdated, FixType.None)
        {
            // Throws for a service id that is not one of the three known models, so only Wattbike
            // services may be passed in.
            wattbikeModel = WattbikeUtils.GetModelForService(serviceInfo.Id);
            ShiftingType = ShiftingType.Sequential;
            // Starts at gear index 0 so the first gear report differs from it only if the bike is
            // not in its first gear.
            CurrentGearIndicator = new GearIndicator(0);
        }

        /// <inheritdoc/>
        public override bool SendCommand(Command command)
        {
            // make sure underlying hardware and characteristic are ready to go
            var characteristic = CheckServiceCanSendCommand(command);

            // A null characteristic means the hardware or channel is not ready, so the command is
            // rejected rather than queued.
            if (characteristic == null)
            {
                return false;
            }

            switch (command.Type)
            {
                // Get gear and set system weight is sent to write characteristic
                case CommandType.GetCurrentGear:
                    return ProcessBasicCommand(command, characteristic, SendGetCurrentGear);
                case CommandType.SetSystemWeight:
                    // The weight is rebuilt from settings each time this runs, so the value sent
                    // follows the latest rider settings.
                    return ProcessBasicCommand(command, characteristic, () => new SystemWeightParams(settings), SendSetSystemWeight);
            }

            // Any other command type is left to the base service.
            return base.SendCommand(command);
        }

        /// <inheritdoc />
        protected override void CharacteristicsDiscovered(BleResponse<List<BleCharacteristicInfo>> response)
        {
            // Each model uses its own characteristic ids; whichever of them the bike exposes is
            // used.
            writeCharacteristic = response.Data.FirstOrDefault(c =>
                c.MatchGuid(BleApi.Characteristics.WattbikeAtomWrite) ||
                c.MatchGuid(BleApi.Characteristics.WattbikeAtomXWrite) ||
                c.MatchGuid(BleApi.Characteristics.WattbikeProtonWrite));
            readCharacteristic = response.Data.FirstOrDefault(c =>
                c.MatchGuid(BleApi.Characteristics.WattbikeAtomRead) ||
                c.MatchGuid(BleApi.Characteristics.WattbikeAtomXRead) ||
                c.MatchGuid(BleApi.Characteristics.WattbikeProtonRead));

            // Without the notify channel no gear or shifter reports can arrive, so the service is
            // marked failed.
            if (readCharacteristic == null)
            {
                Log.Warn("[ReadCharacteristic] Read characteristic not found.");
                State = ServiceState.Failed;
            }
            else
            {
                // Subscribing comes before the init write so replies to init and the first gear
                // request are not missed.
                SubscribeCharacteristic(readCharacteristic, OnCharacteristicValueSubscribed, OnCharacteristicValueRead, true);
            }

            if (writeCharacteristic == null)
            {
                Log.Warn("[WriteCharacteristic] Write characteristic not found.");
                State = ServiceState.Failed;
            }

            // Init is attempted even when a channel is missing; a failed send marks the service
            // failed.
            if (!SendInit())
            {
                State = ServiceState.Failed;
            }
        }

        /// <inheritdoc />
        protected override BleCharacteristicInfo GetCharacteristicForCommandType(CommandType type)
        {
            switch (type)
            {
                // Both commands go to the write channel and return null until it has been found.
                case CommandType.GetCurrentGear when writeCharacteristic != null:
                case CommandType.SetSystemWeight when writeCharacteristic != null:
                    return writeCharacteristic;
                default:
                    return null;
            }
        }

        /// <inheritdoc />
        protected override bool CheckState()
        {
            // The service only counts as ready after the bike confirmed the init packet.
            return initialized;
        }

        /// <summary>
        /// Sends the initialization packet necessary for communication with Wattbike.
        /// </summary>
        /// <returns><c>True</c> if command has been sent and confirmed successfully, <c>false</c> otherwise.</returns>
        private bool SendInit()
        {
            // The packet depends on the model, so the model resolved in the constructor must match
            // the bike.
            return WriteCharacteristicRaw(writeCharacteristic, WattbikeFactory.InitPacket(wattbikeModel), BleCharacteristicWriteType.WriteWithResponse, (hwInterface, info, response) =>
            {
                if (response.IsSuccess)
                {
                    // Gear and weight commands become available only once init succeeds, then the
                    // gear is requested at once to seed the current gear.
                    AddSupportedCommand(CommandType.GetCurrentGear | CommandType.SetSystemWeight);
                    initialized = true;
                    CheckAndSetState();
                    SendCommand(CommandFactory.GetCurrentGear());
                }
                else
                {
                    State = ServiceState.Failed;
                    Log.Warn("[{Device}] Init command failed", writeCharacteristic.ToLogObject());
                }
            });
        }

        /// <summary>
        /// Sends the command to set system weight
        /// </summary>
        /// <param name="command">Command instance.</param>
        /// <param name="characteristic">Characteristic where command should be sent to.</param>
        /// <param name="systemWeightParams">Command data.</param>
        /// <returns><c>true</c> if packet has been sent successfully, <c>false</c> otherwise.</returns>
        private bool SendSetSystemWeight(Command command, BleCharacteristicInfo characteristic, SystemWeightParams systemWeightParams)
        {
            // Skips the write when the bike already holds the same weight, and completes the
            // command straight away.
            if (!Equals(systemWeightOnDevice, systemWeightParams))
            {
                return WriteCharacteristic(characteristic, WattbikeFactory.SetSystemWeightPacket(wattbikeModel, systemWeightParams), BleCharacteristicWriteType.WriteWithResponse, (hwInterface, info, response) =>
                {
                    // Set only after a confirmed write so a failed write leaves the old value and
                    // the next request writes again.
                    if (response.IsSuccess)
                    {
                        systemWeightOnDevice = systemWeightParams;
                    }
                    else
                    {
                        Log.Warn("[{Device}] Set system weight command failed", characteristic.ToLogObject());
                    }

                    // Completes the command only if it is still the one at the head of this
                    // characteristic's queue; a failed write fails it.
                    if (ReferenceEquals(command, GetAndRemoveCommand(characteristic)?.Command))
                    {
                        command.InvokeAction(response.IsSuccess ? CommandResponseCode.Success : CommandResponseCode.OperationFailed);
                    }
                });
            }
            else
            {
                RemoveAndInvokeCommandSuccess(command, characteristic);
                return true;
            }
        }

        /// <summary>
        /// Sends the command to get current gear via write characteristic.
        /// </summary>
        /// <param name="characteristic">Characteristic where command should be sent to.</param>
        /// <returns><c>true</c> if packet has been sent successfully, <c>false</c> otherwise.</returns>
        private bool SendGetCurrentGear(BleCharacteristicInfo characteristic)
        {
            return WriteCharacteristic(characteristic, WattbikeFactory.GetCurrentGearPacket(wattbikeModel), BleCharacteristicWriteType.WriteWithResponse);
        }

        /// <summary>
        /// Callback invoked when a subscription to characteristic notifications is either enabled or disabled.
        /// </summary>
        /// <param name="hwInterface">Hardware interface instance.</param>
        /// <param name="characteristic">Characteristic subscribed.</param>
        /// <param name="response">Response representing the result of subscribing.</param>
        private void OnCharacteristicValueSubscribed(IBleHwInterface hwInterface, BleCharacteristicInfo characteristic, BleResponse response)
        {
            if (!response.IsSuccess)
            {
                Log.Warn("[{Device}] Subscription to read characteristic failed: {Characteristic}", characteristic.ToLogObject());
            }
        }

        /// <summary>
        /// Callback invoked when characteristic either wasn't read or was read is read from a device or is pushed via Notification or Indication mechanism.
        /// </summary>
        /// <param name="hwInterface">Hardware interface instance.</param>
        /// <param name="characteristic">Characteristic being read.</param>
        /// <param name="response">Response representing the result of reading characteristic value.</param>
        private void OnCharacteristicValueRead(IBleHwInterface hwInterface, BleCharacteristicInfo characteristic, BleResponse<byte[]> response)
        {
            // Replies are parsed into a command type plus payload; anything that does not parse is
            // logged and dropped.
            var result = CheckCharacteristicResponse(characteristic, response, (_, bleResponse) =>
                new WattbikeResponseValue(characteristic.Id, bleResponse.Data), out var value);

            if (result != CommandResponseCode.Success)
            {
                Log.Warn("[{Device}] Read characteristic invalid response: {Characteristic}", characteristic.ToLogObject(), characteristic.ToLogObject());
                return;
            }
            
            if (Debug)
            {
                Log.Debug("[{Device}] Received response: {Response}", characteristic.ToLogObject(), value);
            }

            switch (value.CommandType)
            {
                case WattbikeCommand.GetGear:
                    ProcessGearResponse(value);
                    break;
                case WattbikeCommand.BikeRightShifterEvent:
                    ProcessRightShifterEvent(value);
                    break;
                case WattbikeCommand.BikeLeftShifterEvent:
                    ProcessLeftShifterEvent(value);
                    break;
                case WattbikeCommand.GetGradient:
                    GetSimMode(value);
                    break;
                case WattbikeCommand.GetErgMode:
                    GetErgMode(value);
                    break;

                // The init reply carries nothing to act on.
                case WattbikeCommand.SystemInit:
                    break;
                default:
                    // Each unknown type is warned about only once to keep the log from flooding.
                    Log.Once(value.CommandType)?.Warn("[{Device}] Unexpected command type: {CommandType}. Values {Value}", characteristic.ToLogObject(), value.CommandType, value.DataPayload.ToHexString());
                    break;
            }
        }

        /// <summary>
        /// Processes a gear response from the Wattbike device.
        /// </summary>
        /// <param name="value">The wattbike response containing gear information.</param>
        private void ProcessGearResponse(WattbikeResponseValue value)
        {
            byte[] dataPayload = value.DataPayload;
            // Needs the gear byte and the requested byte; shorter payloads are ignored.
            if (dataPayload.Length < 2)
            {
                Log.Warn("[{Device}] Gear response payload too short", writeCharacteristic.ToLogObject());
                return;
            }

            byte gear = dataPayload[0];
            byte requested = dataPayload[1];

            // The bike counts gears from 1 and the indicator from 0, so a reported 1 becomes index
            // 0.
            GearIndicator gearIndicator = new GearIndicator(gear - 1);
            
            // Listeners are told only on an actual change, with the new gear first and the old
            // second.
            if (!gearIndicator.Equals(CurrentGearIndicator))
            {
                var oldGear = CurrentGearIndicator;
                CurrentGearIndicator = gearIndicator;
                CurrentGearChanged?.Invoke(gearIndicator, oldGear);
            }
            
            if (Debug)
            {
                Log.Debug("[{Device}] Gear updated: {Gear} Requested: {Requested}", writeCharacteristic.ToLogObject(), gear, requested);
            }
        }

        /// <summary>
        /// Processes a right shifter event from the Wattbike device.
        /// </summary>
        /// <param name="value">The wattbike response containing right shifter event information.</param>
        private void ProcessRightShifterEvent(WattbikeResponseValue value)
        {
            byte[] dataPayload = value.DataPayload;
            // For Wattbike shifter events, expect 2 bytes: Button and Event
            if (dataPayload.Length < 2)
            {
                return;
            }

            // Byte 0 is the button and byte 1 the event; the values are cast without checking they
            // are defined enum members.
            ShifterButton button = (ShifterButton)dataPayload[0];
            ShifterEventType eventType = (ShifterEventType)dataPayload[1];
            var evt = new ShifterEvent(ShifterSide.Right, button, eventType);
            
            ShifterEventReceived?.Invoke(evt);
            
            if (Debug)
            {
                Log.Debug("[{Device}] Right shifter event: Button={Button} Event={Event}", writeCharacteristic.ToLogObject(), button, eventType);
            }
        }

        /// <summary>
        /// Processes a left shifter event from the Wattbike device.
        /// </summary>
        /// <param name="value">The wattbike response containing left shifter event information.</param>
        private void ProcessLeftShifterEvent(WattbikeResponseValue value)
        {
            byte[] dataPayload = value.DataPayload;
            if (dataPayload.Length < 2)
            {
                return;
            }

            ShifterButton button = (ShifterButton)dataPayload[0];
            ShifterEventType eventType = (ShifterEventType)dataPayload[1];
            var evt = new ShifterEvent(ShifterSide.Left, button, eventType);
            
            ShifterEventReceived?.Invoke(evt);
            
            if (Debug)
            {
                Log.Debug("[{Device}] Left shifter event: Button={Button} Event={Event}", writeCharacteristic.ToLogObject(), button, eventType);
            }
        }

        private void GetErgMode(WattbikeResponseValue value)
        {
            byte[] dataPayload = value.DataPayload;

            // Needs four bytes: mode, a little-endian 16-bit power and a requested byte.
            if (dataPayload.Length < 4)
            {
                return;
            }

            byte mode = dataPayload[0];
            ushort power = BitConverter.ToUInt16(dataPayload, 1);
            byte requested = dataPayload.Length > 3 ? dataPayload[3] : (byte)0;
            // Mode 2 means power-target mode; entering it clears gradient mode, but leaving it
            // does not set gradient mode.
            inErgMode = (mode == 2);
            if (inErgMode)
            {
                inSimMode = false;
            }

            if (Debug)
            {
                Log.Debug("[{Device}] Get Erg mode: {Mode} Power: {Power} Requested: {Requested}", 
                    writeCharacteristic.ToLogObject(), inErgMode, power, requested);
            }
        }

        /// <summary>
        /// Any gradient report, even a zero gradient, switches the state to gradient mode.
        /// </summary>
        private void GetSimMode(WattbikeResponseValue value)
        {
            byte[] dataPayload = value.DataPayload;

            // 4 byte float
            if (dataPayload.Length < 4)
            {
                return;
            }

            // The 4-byte float is read in the host byte order of BitConverter.
            float gradient = BitConverter.ToSingle(dataPayload, 0);
            inSimMode = true;
            inErgMode = false;

            if (Debug)
            {
                Log.Debug("[{Device}] Get Sim mode gradient: {Gradient}", writeCharacteristic.ToLogObject(), gradient);
            }
        }
    }
}
