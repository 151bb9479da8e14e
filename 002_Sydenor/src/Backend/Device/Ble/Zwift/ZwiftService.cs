/*
 * Runs the Zwift protocol for one trainer or remote-control device over three BLE characteristics:
 * it subscribes to the async and TX characteristics and writes every outgoing packet to RX. Once
 * TX subscription is confirmed, it writes a RideOn message to RX. The first TX reply (or, for
 * unencrypted devices, a recognised async message) completes the handshake, and for encrypted
 * devices that reply also carries the device public key used to set up decryption. Commands are
 * rejected until the handshake completes; after that they are encoded as hub packets, gear-ratio
 * acks on TX resolve pending gear commands, and async notifications are decrypted if needed,
 * parsed by their leading type byte and forwarded as characteristic values. Handshake flags, the
 * weight and gear ratio last confirmed on the device, and the time of the last gear request are
 * shared between the write paths and the notification handlers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Caliburn.Micro;
using NLog;
using PeldaRia.Logging;
using Sydenor.Backend.Device.Ble.Service;
using Sydenor.Backend.Device.Ble.HwInterface;
using Sydenor.Backend.Device.Ble.Characteristic;
using Sydenor.Backend.Device.Commands;
using PeldaRia.Utils;
using PeldaRia.Utils.Clocks;
using Sydenor.Backend.Device.Ble.Zwift.Crypto;
using Sydenor.Backend.Device.Ble.Zwift.Characteristics;
using Sydenor.Backend.Device.Logging;
using Sydenor.Backend.Logging;
using Sydenor.Backend.Settings;
using Sydenor.Backend.Device;


namespace Sydenor.Backend.Device.Ble.Zwift
{
    /// <summary>
    /// The device type passed to the constructor fixes whether encryption is used and which
    /// capabilities and commands are advertised; neither changes afterwards.
    /// </summary>
    public class ZwiftService : BleService
    {
        private static readonly ILogger Log = SydenorLogger.GetLogger();

        /// <summary>
        /// Both crypto fields stay null for device types without encryption, and RequireEncryption
        /// is derived from zwiftCrypto being non-null.
        /// </summary>
        private readonly LocalKeyProvider localKeyProvider;
        private readonly ZwiftCrypto zwiftCrypto;

        private readonly BleCharacteristicWriteType writeType;
        /// <summary>
        /// Payload of the handshake write; for encrypted devices it is wrapped together with the
        /// local key before sending.
        /// </summary>
        private readonly byte[] rideOnMessageData;
        /// <summary>
        /// When false, any first TX reply after the RideOn write counts as a valid handshake,
        /// unless processing the public key fails.
        /// </summary>
        private readonly bool requireStartingRideOnMsgValidation;
        private readonly IEventAggregator messenger;

        /// <summary>
        /// Set after a successful gear write, so the next async notification asks the device for
        /// its actual ratio.
        /// </summary>
        private bool _requestCurrentGearRatio;
        /// <summary>
        /// Null until a weight write succeeds through SetSimParameters, so the first sim command
        /// always sends the weight first.
        /// </summary>
        private SystemWeightParams _systemWeightOnDevice;
        /// <summary>
        /// Filled only from successful gear-ratio acks; SendTargetGearRation skips writes equal to
        /// it.
        /// </summary>
        private GearRatioParams _currentGearRatioOnDevice;
        private BleCharacteristicInfo _zwiftRxCharacteristic;
        private bool _zwiftAsyncSubscribed;
        private bool _zwiftTxSubscribed;
        /// <summary>
        /// Completed gates SendCommand and all async processing; Started is true only between a
        /// successful RideOn write and the reply that ends the handshake.
        /// </summary>
        private bool _handShakeCompleted;
        private bool _handShakeStarted;
        /// <summary>
        /// Compared with Clock.Now on each async notification: with a request at 100 s and a
        /// notification at 116 s, 16 s exceeds the 15 s validity, so a new gear request is sent.
        /// </summary>
        private TimeSpan _lastGetGearRatioRequestTimestamp = TimeSpan.Zero;
        private readonly TimeSpan _gearRatioValidityTimeSpan = TimeSpan.FromSeconds(15);

        private ZwiftDeviceType DeviceType { get; }

        internal ZwiftService(ZwiftDeviceType deviceType, BleServiceInfo service, IEventAggregator messenger, IDeviceEnvironment settings, IBleHwInterface hwInterface,
            ServiceStateChanged serviceStateChanged, ServiceCapabilitiesUpdated serviceCapabilitiesUpdated, BleCharacteristicWriteType writeType = BleCharacteristicWriteType.WriteWithoutResponse,
            byte[] rideOnMessage = null, bool requireStartingRideOnMsgValidation = true)
            : base(service, settings, hwInterface, serviceStateChanged, serviceCapabilitiesUpdated, FixType.None)
        {
            DeviceType = deviceType;
            this.writeType = writeType;
            this.messenger = messenger;
            // A null rideOnMessage falls back to the factory default, which is also the prefix
            // used to validate the TX handshake reply.
            this.rideOnMessageData = rideOnMessage ?? ZwiftPacketFactory.GetRideOnMessage();
            this.requireStartingRideOnMsgValidation = requireStartingRideOnMsgValidation;

            if (ZwiftUtils.RequiresEncryption(deviceType))
            {
                localKeyProvider = new LocalKeyProvider();
                zwiftCrypto = new ZwiftCrypto(localKeyProvider);
            }
            
            // Trainers advertise cadence and power and accept ZwiftDeviceService commands; remote
            // controls advertise only the RemoteControl source and accept auth challenge
            // responses. IsRemoteControl reads this flag back.
            if (!ZwiftUtils.IsRemoteControlDevice(deviceType))
            {
                this.CheckAndAddCapabilities(SydenorAttribute.Cadence, DeviceSourceType.CyclingCadence, false);
                this.CheckAndAddCapabilities(SydenorAttribute.Power, DeviceSourceType.CyclingPower, false);
                this.AddSupportedCommand(CommandType.ZwiftDeviceService);
            }
            else
            {
                this.CheckAndAddCapabilities(SydenorAttribute.None, DeviceSourceType.RemoteControl, false);
                this.AddSupportedCommand(CommandType.SetAuthChallengeResponse);
            }
        }

        /// <summary>
        /// Debug output needs both the logger's debug level and the app config switch.
        /// </summary>
        private static bool Debug => Log.IsDebugEnabled && AppConfig.DebugBleZwift;

        private bool IsRemoteControl => SupportedSourceTypes.HasFlag(DeviceSourceType.RemoteControl);
        private bool RequireEncryption => zwiftCrypto != null;

        /// <summary>
        /// Leading type bytes that count as proof of a live link in the unencrypted handshake
        /// fallback of ZwiftAsyncCharacteristicChanged.
        /// </summary>
        private static readonly byte[] KnownZwiftMessageTypes = new byte[] { 3, 35, 42, 55, 60 };

        protected override bool CheckState()
        {
            // The RideOn write happens only in the TX subscription callback, so the handshake
            // cannot complete before TX is subscribed; the async subscription and the stored RX
            // characteristic are still checked separately.
            return _zwiftAsyncSubscribed && _zwiftTxSubscribed && _zwiftRxCharacteristic != null && _handShakeCompleted;
        }

        public override bool SendCommand(Command command)
        {
            // Before the handshake a command is rejected by returning false, and its callback is
            // not invoked.
            if (!_handShakeCompleted)
                return false;

            var characteristic = CheckServiceCanSendCommand(command);
            // A missing characteristic fails the command through its callback as well as through
            // the return value.
            if (characteristic == null)
            {
                command.InvokeAction(CommandResponseCode.OperationFailed, null);
                return false;
            }

            switch (command.Type)
            {
                case CommandType.SetTargetPower:
                    return ProcessBasicCommand(command, characteristic,
                        commandParamValue => new PowerParams(commandParamValue), SendTargetPower);

                // The weight is written first when it differs from the cached value, and the sim
                // parameters are sent only from that write's callback, so the device always gets
                // them in that order. The cache is updated only on success; if the weight write
                // fails, the sim command fails without being sent.
                case CommandType.SetSimParameters:
                    var systemWeightToSet = new SystemWeightParams(settings);

                    if (NeedsSendWeight(_systemWeightOnDevice, systemWeightToSet))
                        return SendSetSystemWeight(
                            CommandFactory.SetSystemWeight(status =>
                            {
                                if (!status.IsSuccess)
                                {
                                    command.InvokeAction(CommandResponseCode.OperationFailed, null);
                                    return;
                                }
                                _systemWeightOnDevice = systemWeightToSet;
                                ProcessBasicCommand(command, characteristic,
                                    commandParamValue => new SimParams(commandParamValue, this.settings),
                                    SendTargetSimModeParams);
                            })
                            , characteristic, systemWeightToSet);
                    // Weight already matches the device, so only the sim packet goes out.
                    return ProcessBasicCommand(command, characteristic,
                        commandParamValue => new SimParams(commandParamValue, this.settings), SendTargetSimModeParams);

                case CommandType.SetSystemWeight:
                    // This path writes the weight without updating _systemWeightOnDevice; only the
                    // SetSimParameters path refreshes that cache.
                    return ProcessBasicCommand(command, characteristic, () => new SystemWeightParams(settings), SendSetSystemWeight);

                case CommandType.SetTargetGear:
                    return ProcessBasicCommand(command, characteristic, commandParamValue => new GearRatioParams(commandParamValue), SendTargetGearRation);

                // The request is written, then the pending command is removed and completed at
                // once, with success meaning the write was accepted. The ratio itself reaches
                // listeners later, when the TX ack raises a characteristic change.
                case CommandType.GetCurrentGear:
                    {
                        var result = ProcessBasicCommand(command, characteristic, SendGetGearRation);
                        command = GetAndRemoveCommand(characteristic, command.Type)?.Command ?? command;

                        if (result)
                        {
                            command.InvokeSuccessAction(null);
                            return result;
                        }
                        else
                        {
                            command.InvokeAction(CommandResponseCode.OperationFailed, null);
                            return result;
                        }
                    }

                case CommandType.SetAuthChallengeResponse:
                    {
                        // On success the command is completed by the write callback inside
                        // SendAuthChallengeResponse; only failures are resolved here.
                        var resultAuth = ProcessBasicCommand(command, characteristic, 
                            commandParamValue => new AuthenticationChallengeResponseParams(commandParamValue), SendAuthChallengeResponse);
                        
                        if (!resultAuth)
                        {
                            command = GetAndRemoveCommand(characteristic, command.Type)?.Command ?? command;
                            command.InvokeAction(CommandResponseCode.OperationFailed, null);
                        }
                        
                        return resultAuth;
                    }
            }

            // Command types not handled above, such as SetResistanceControlType, go to the base
            // implementation.
            return base.SendCommand(command);
        }

        protected override BleCharacteristicInfo GetCharacteristicForCommandType(CommandType type)
        {
            // CommandType is tested with HasFlag, so any type carrying one of these flags maps to
            // RX; before RX is discovered the result is null and the command fails.
            if (type.HasFlag(CommandType.SetSimParameters) || type.HasFlag(CommandType.SetTargetGear) ||
                type.HasFlag(CommandType.GetCurrentGear) || type.HasFlag(CommandType.SetTargetPower) || 
                type.HasFlag(CommandType.SetResistanceControlType) || type.HasFlag(CommandType.SetAuthChallengeResponse) ||
                type.HasFlag(CommandType.SetSystemWeight))
                return _zwiftRxCharacteristic;
            return null;
        }

        protected override void CharacteristicsDiscovered(BleResponse<List<BleCharacteristicInfo>> response)
        {
            // TX is mandatory and DeviceType must be a defined enum value; the async and RX
            // characteristics are not checked here, but CheckState still requires them.
            if (!response.Data.Any(ch => ch.MatchGuid(BleApi.Characteristics.ZwiftTx)) || !EnumUtils<ZwiftDeviceType>.IsDefined(DeviceType))
            {
                this.State = ServiceState.Failed;
                return;
            }

            // Subscriptions complete asynchronously through the callbacks, which set the
            // subscribed flags; RX is only stored because the service writes to it and never reads
            // it.
            response.Data.ForEach(characteristic =>
            {
                if (characteristic.MatchGuid(BleApi.Characteristics.ZwiftAsync))
                    this.SubscribeCharacteristic(characteristic, ZwiftAsyncCharacteristicSubscribed, ZwiftAsyncCharacteristicChanged, true);
                else if (characteristic.MatchGuid(BleApi.Characteristics.ZwiftTx))
                    this.SubscribeCharacteristic(characteristic, ZwiftTxCharacteristicSubscribed, ZwiftTxCharacteristicChanged, true);
                else if (characteristic.MatchGuid(BleApi.Characteristics.ZwiftRx))
                    _zwiftRxCharacteristic = characteristic;
            });
        }

        private void ZwiftAsyncCharacteristicSubscribed(IBleHwInterface hwInterface, BleCharacteristicInfo characteristic, BleResponse response)
        {
            _zwiftAsyncSubscribed = true;
        }

        private void ZwiftTxCharacteristicSubscribed(IBleHwInterface hwInterface, BleCharacteristicInfo characteristic, BleResponse response)
        {
            _zwiftTxSubscribed = true;

            // With encryption, the factory builds the handshake from the local key provider and
            // the configured payload; otherwise the payload is sent as is.
            byte[] rideOnMsg = RequireEncryption
                ? ZwiftPacketFactory.GetRideOnMessage(localKeyProvider, this.rideOnMessageData)
                : this.rideOnMessageData;

            if (Debug)
            {
                Log.Debug("Write ZwiftRX characteristic - Handshake RideOn message: {Data}", rideOnMsg.ToHexString().Replace("-", ""));
            }

            // A successful write only marks the handshake as started, since completion waits for
            // the device's reply; a failed write puts the whole service into Failed.
            WriteCharacteristicRaw(_zwiftRxCharacteristic, rideOnMsg, writeType, (_, _, writeResponse) =>
            {
                if (writeResponse.IsSuccess)
                {
                    _handShakeStarted = true;
                }
                else
                {
                    Log.Error("Error writing Handshake data to Zwift RX characteristic[{Devie}] Error: {Error}",
                        ServiceInfo.ToLogObject(), response.Error?.ToString());
                    State = ServiceState.Failed;
                }
            });
        }

        private void ZwiftAsyncCharacteristicChanged(IBleHwInterface hwInterface, BleCharacteristicInfo characteristic,
            BleResponse<byte[]> response)
        {
            // Failed or empty notifications are dropped before any state is touched.
            if (!response.IsSuccess || response.Data is not { Length: > 0 })
                return;

            // Unencrypted devices that send recognised async data after the RideOn write, without
            // a TX reply, are treated as having completed the handshake. The parse here already
            // records trainer values, but the parsed value is not forwarded. A type that parses to
            // null, such as Unknown42, cannot complete the handshake this way.
            if (!RequireEncryption && !_handShakeCompleted && _handShakeStarted &&
                KnownZwiftMessageTypes.Contains(response.Data[0]) && ParseCharacteristicValue(response.Data) != null)
            {
                _handShakeStarted = false;
                _handShakeCompleted = true;
                CheckAndSetState();
                Log.WarnOncePerUserOrDebug(null, Debug, () => $"Zwift handshake completed without RideOn message ACK from incoming notification data. Assuming success.", "ZwiftHandshakeWithoutFromData");
                return;
            }

            // Nothing else is processed until the handshake completes; for encrypted devices this
            // also keeps decryption from running before the key exchange.
            if (!_handShakeCompleted)
                return;

            // Async traffic drives gear polling: a request goes out after a gear write or once the
            // last request is older than the validity window. Remote controls never poll.
            if (!IsRemoteControl && _handShakeCompleted &&
                (_requestCurrentGearRatio || Clock.Now - _lastGetGearRatioRequestTimestamp > _gearRatioValidityTimeSpan))
            {
                if (_zwiftRxCharacteristic == null)
                {
                    Log.Warn("Try send get gear ration command, but {Characteristic} is null", "zwiftRxCharacteristic");
                }
                else
                {
                    SendGetGearRation(_zwiftRxCharacteristic);
                    // The flag is cleared only when a request was actually sent, so a missing RX
                    // leaves it set for the next notification.
                    _requestCurrentGearRatio = false;
                }
            }
            
            var messageValue = response.Data;
            
            // Encrypted messages carry a 4-byte nonce ahead of the ciphertext, as split in
            // DecryptMessage; a message that fails to decrypt is discarded.
            if (RequireEncryption)
            {
                try
                {
                    messageValue = DecryptMessage(response.Data);
                }
                catch (Exception ex)
                {
                    Log.Warn(ex, "Failed to decrypt Zwift message. Msg: {Msg}, Error: {ErrorMsg}", response.Data?.ToHexString(), ex.Message);
                    return;
                }
            }

            try
            {
                // ParseCharacteristicValue returns null for short, unhandled or auth-challenge
                // messages, and those raise no change event.
                var characteristicValue = ParseCharacteristicValue(messageValue);
                if (characteristicValue != null)
                    InvokeCharacteristicChanged(characteristicValue);
            }
            catch (Exception e)
            {
                var messageValueStr = messageValue.ToHexString();
                Log.WarnOncePerUserOrDebug(e, Debug, () => $"Failed to parse Zwift Async characteristic notification. message: {messageValueStr}",
                    messageValueStr);
            }
        }

        private void ZwiftTxCharacteristicChanged(IBleHwInterface hwInterface, BleCharacteristicInfo characteristic,
            BleResponse<byte[]> response)
        {
            // The pattern also rejects a null response, not only failed or empty ones.
            if (response is not { IsSuccess: true, Data: { Length: > 0 } })
                return;

            if (_handShakeStarted)
            {
                // Clearing the flag first means every later TX packet takes the gear-ack path
                // below instead of being read as another handshake reply.
                _handShakeStarted = false;

                // The check is against the factory default RideOn message, not the configured
                // rideOnMessageData.
                bool handShakeCompletedSuccessfully = response.Data.StartWith(ZwiftPacketFactory.GetRideOnMessage());
                bool handShakeValid = !requireStartingRideOnMsgValidation || handShakeCompletedSuccessfully;

                if (RequireEncryption)
                {
                    // This runs before the validity check. If no 64-byte key follows the prefix,
                    // the handshake is treated as failed.
                    try
                    {
                        ProcessDevicePublicKeyResponse(response.Data);
                    }
                    catch (Exception ex)
                    {
                        Log.Warn(ex, "Failed to process Zwift device public key. Error: {ErrorMsg}", ex.Message);
                        handShakeValid = false;
                    }
                }

                // Success re-evaluates state through CheckAndSetState; failure marks the service
                // Failed, and SendCommand keeps rejecting commands.
                _handShakeCompleted = handShakeValid;
                if (_handShakeCompleted)
                {
                    Log.Info("Zwift handshake completed");
                    CheckAndSetState();
                }
                else
                {
                    Log.Warn("Zwift handshake failed");
                    State = ServiceState.Failed;
                }

                return;
            }

            // Apart from the handshake reply, only gear-ratio acks are handled; any other TX data
            // is ignored.
            if (response.Data[0] == 0x3C) // 60 - ack of set gear ratio command from virtual device
            {
                try
                {
                    // 3C112209010F640000000000000000
                    var gearRatioValue = new GearRatioCharacteristicValue(response.Data);
                    var errorCode = gearRatioValue.ToDeviceCommandResponseCode();

                    // A device error fails only a pending GetCurrentGear command, passing on the
                    // mapped response code.
                    if (errorCode != CommandResponseCode.Success)
                    {
                        if (Debug)
                        {
                            Log.Debug("Zwift response error: {Response}", response.Data.ToHexString());
                        }

                        GetAndRemoveCommand(_zwiftRxCharacteristic, CommandType.GetCurrentGear)?.Command.InvokeAction(errorCode, null);
                    }
                    else
                    {
                        // Caching the confirmed ratio lets SendTargetGearRation skip repeated
                        // identical targets.
                        _currentGearRatioOnDevice = new GearRatioParams(gearRatioValue.GearRatio);

                        // A pending RX command is removed without filtering by type; only
                        // SetTargetGear or GetCurrentGear commands get the ratio as their result.
                        var command = GetAndRemoveCommand(_zwiftRxCharacteristic)?.Command;
                        if (command?.Type is CommandType.SetTargetGear or CommandType.GetCurrentGear)
                            command.InvokeSuccessAction(gearRatioValue.GearRatio);

                        // The ratio is also raised as a characteristic change, which is how
                        // GetCurrentGear requests surface their result.
                        InvokeCharacteristicChanged(gearRatioValue);
                    }
                }
                catch (Exception ex)
                {
                    var responseDataStr = response.Data.ToHexString();
                    Log.WarnOncePerUserOrDebug(ex, Debug, () => $"Error processing Zwift response. Data :[{responseDataStr}]", responseDataStr);

                    // A parse failure resolves a pending GetCurrentGear as UnexpectedResult.
                    GetAndRemoveCommand(_zwiftRxCharacteristic, CommandType.GetCurrentGear)?.Command.InvokeAction(CommandResponseCode.UnexpectedResult, null);
                }
            }
        }

        private bool SendTargetGearRation(Command command, BleCharacteristicInfo characteristic, GearRatioParams gearRatioParams)
        {
            // Object.Equals treats null and a value as different, so until the first ack every
            // target is written. When the target equals the confirmed ratio, the command succeeds
            // at once with that ratio and nothing is sent.
            if (NeedSetGearRatio(gearRatioParams, _currentGearRatioOnDevice))
            {
                var data = ZwiftPacketFactory.GetHubCommandPacket(gearRatioParams);

                if (Debug)
                {
                    Log.Debug("Write ZwiftRX characteristic - Virtula gear ratio data packet: {Data}", data.ToHexString());
                }

                // The callback sets _requestCurrentGearRatio so the next async notification reads
                // back the ratio the device applied. It completes the command registered for this
                // type, falling back to the one passed in.
                var result = WriteCharacteristic(characteristic, data, writeType, (_, _, _) =>
                {
                    _requestCurrentGearRatio = true;
                    (GetAndRemoveCommand(characteristic, command.Type)?.Command ?? command).InvokeSuccessAction(null);
                });


                // False means the write was not queued, so the pending entry is removed before
                // failing the command directly.
                if (!result)
                {
                    GetAndRemoveCommand(characteristic, command.Type);
                    command.InvokeAction(CommandResponseCode.OperationFailed, null);
                }

                return result;
            }
            else
            {
                GetAndRemoveCommand(characteristic, command.Type);
                command.InvokeSuccessAction(gearRatioParams.GearRatio);
                return true;
            }
        }

        /// <summary>
        /// The request is sent without a callback; the answer arrives as a TX gear ack. The
        /// timestamp is updated before the write, so even a failed write delays the next periodic
        /// poll by the validity window.
        /// </summary>
        private bool SendGetGearRation(BleCharacteristicInfo characteristicInfo)
        {
            var data = ZwiftPacketFactory.GetGearRequestHubCommandPacket();

            if (Debug)
            {
                Log.Debug("Write ZwiftRX characteristic - Virtula gear ratio data packet: {Data}", data.ToHexString());
            }

            _lastGetGearRatioRequestTimestamp = Clock.Now;
            return WriteCharacteristic(_zwiftRxCharacteristic, data, writeType, null);
        }

        /// <summary>
        /// Same write-and-complete pattern as the other hub commands; the weight cache is not
        /// touched here.
        /// </summary>
        private bool SendSetSystemWeight(Command command, BleCharacteristicInfo characteristic, SystemWeightParams systemWeightParams)
        {
            var data = ZwiftPacketFactory.GetHubCommandPacket(systemWeightParams);

            if (Debug)
            {
                Log.Debug("Write ZwiftRX characteristic - System weight data packet: {Data}", data.ToHexString());
            }

            var result = WriteCharacteristic(characteristic, data, writeType, (_, _, _) =>
            {
                (GetAndRemoveCommand(characteristic, command.Type)?.Command ?? command).InvokeSuccessAction(null);
            });

            if (!result)
            {
                GetAndRemoveCommand(characteristic, command.Type);
                command.InvokeAction(CommandResponseCode.OperationFailed, null);
            }

            return result;
        }

        private bool SendTargetSimModeParams(Command command, BleCharacteristicInfo characteristic, SimParams simParams)
        {
            var data = ZwiftPacketFactory.GetHubCommandPacket(simParams);

            if (Debug)
            {
                Log.Debug("Write ZwiftRX characteristic - Sim mode data packet: {Data}", data.ToHexString());
            }

            var result = WriteCharacteristic(characteristic, data, writeType, (_, _, _) =>
            {
                (GetAndRemoveCommand(characteristic, command.Type)?.Command ?? command).InvokeSuccessAction(null);
            });

            if (!result)
            {
                GetAndRemoveCommand(characteristic, command.Type);
                command.InvokeAction(CommandResponseCode.OperationFailed, null);
            }

            return result;
        }

        /// <summary>
        /// Empty challenge data fails before anything is written; SendCommand then removes the
        /// pending command and fails it.
        /// </summary>
        private bool SendAuthChallengeResponse(Command command, BleCharacteristicInfo characteristic, AuthenticationChallengeResponseParams challengeResponse)
        {
            if (challengeResponse == null || (challengeResponse.ByteData?.Length ?? 0) == 0)
            {
                Log.Error("Invalid auth challenge response data for command {CommandType} - data is null or empty", command.Type);
                return false;
            }

            if (Debug)
                Log.Debug("Write ZwiftRX characteristic - Auth challenge response: {Data}", challengeResponse.ByteData.ToHexString());

            // The factory wraps the raw challenge-response bytes into the device's response
            // packet.
            var responsePacket = ZwiftPacketFactory.GetAuthenticationResponsePacket(challengeResponse.ByteData);

            // Unlike the other hub commands, this callback reads the write result and fails the
            // command on an unsuccessful write.
            var result = this.WriteCharacteristicRaw(characteristic, responsePacket, writeType, (_, _, writeResponse) =>
            {
                if (writeResponse.IsSuccess)
                {
                    command.InvokeSuccessAction(null);
                }
                else
                {
                    command.InvokeAction(CommandResponseCode.OperationFailed, null);
                }
            });

            return result;
        }

        /// <summary>
        /// Encodes the target power into a hub packet on RX, using the same completion and failure
        /// handling as the other hub commands.
        /// </summary>
        private bool SendTargetPower(Command command, BleCharacteristicInfo characteristic, PowerParams powerParams)
        {

            var data = ZwiftPacketFactory.GetHubCommandPacket(powerParams);

            if (Debug)
            {
                Log.Debug("Write ZwiftRX characteristic - Erg mode data packet: {Data}", data.ToHexString());
            }
            var result = WriteCharacteristic(characteristic, data, writeType, (_, _, _) =>
            {
                (GetAndRemoveCommand(characteristic, command.Type)?.Command ?? command).InvokeSuccessAction(null);
            });

            if (!result)
            {
                GetAndRemoveCommand(characteristic, command.Type);
                command.InvokeAction(CommandResponseCode.OperationFailed, null);
            }

            return result;
        }

        /// <summary>
        /// Symmetric comparison, so the argument order does not matter.
        /// </summary>
        private static bool NeedSetGearRatio(GearRatioParams actual, GearRatioParams newValue)
        {
            return !Equals(actual, newValue);
        }

        /// <summary>
        /// Receives the payload without its type byte. Only the fields the message carries are
        /// recorded; speed is logged but never recorded.
        /// </summary>
        private TrainerRideDataCharacteristicValue ProcessTrainerStateMsg(byte[] data)
        {
            var characteristicValue = new TrainerRideDataCharacteristicValue(data);

            if (Debug)
            {
                var dataToLog = data.ToHexString();
                Log.Debug("Trainer state message: {Data}, [Power: {Power}, Cadence: {Cadence}, Speeed: {Speed}, Hear rate: {HeartRate} ]",
                    dataToLog.Replace("-", ""),
                    characteristicValue.Power, characteristicValue.Cadence, characteristicValue.Speed, characteristicValue.HeartRate);
            }

            if (characteristicValue.Cadence != null)
                RecordValue(SydenorAttribute.Cadence, characteristicValue.Cadence.Value);
            
            if (characteristicValue.Power != null)
                RecordValue(SydenorAttribute.Power, characteristicValue.Power.Value);

            if (characteristicValue.HeartRate != null)
                RecordValue(SydenorAttribute.HeartRate, characteristicValue.HeartRate.Value);
            
            return characteristicValue;
        }
        
        /// <summary>
        /// Before the first successful weight write the cache is null, so Equals reports a
        /// difference and the weight is sent.
        /// </summary>
        private static bool NeedsSendWeight(SystemWeightParams actual, SystemWeightParams newValue)
        {
            return !Equals(actual, newValue);
        }

        private BaseCharacteristicValue ParseCharacteristicValue(byte[] data)
        {
            // Messages shorter than 3 bytes yield null, which also keeps them from completing the
            // unencrypted handshake.
            if (data.Length < 3)
            {
                var dataStr = data.ToHexString();
                Log.WarnOncePerUserOrDebug(null, Debug, () => $"Zwift Async characteristic message too short: {dataStr}", dataStr);
                return null;
            }

            // Trainer parsing gets the payload without the type byte, while the ride pad and
            // button values receive the full message including it.
            byte type = data[0];
            byte[] messageData = data.Skip(1).ToArray();
            
            if (Debug)
            {
                Log.Debug("ZwiftBars response. Packet type:{PacketType} data: {Response}",
                    type, data.ToHexString());
            }
            
            BaseCharacteristicValue characteristicValue = null;
            switch ((ZwiftBarAsyncAddressCharacteristicValues)type)
            {
                case ZwiftBarAsyncAddressCharacteristicValues.Trainer:
                    characteristicValue = ProcessTrainerStateMsg(messageData);
                    break;

                case ZwiftBarAsyncAddressCharacteristicValues.RidePad:
                    characteristicValue = new RidePadStateCharacteristicValue(data);
                    break;

                // Only logged, so it yields null even though its type byte is in
                // KnownZwiftMessageTypes.
                case ZwiftBarAsyncAddressCharacteristicValues.Unknown42: // 42
                    if (Debug)
                    {
                        Log.Debug("Zwift response: {Response}", data.ToHexString());
                    }
                    break;

                case ZwiftBarAsyncAddressCharacteristicValues.ButtonPress: // 37
                    characteristicValue = new ClickStateCharacteristicValue(data);
                    break;

                // BitConverter reads two bytes in little-endian order on common platforms: for
                // [0xFF, 0x03, 0x00] the payload [0x03, 0x00] gives 3. The length check above
                // guarantees those two bytes exist.
                case ZwiftBarAsyncAddressCharacteristicValues.AuthenticationChallenge: // FF
                    // Check if this is [0xFF, 0x03, 0x00] = Auth challenge request
                    if (BitConverter.ToUInt16(messageData, 0) == 0x03) // X-Cloud auth challenge request
                    {
                        if (Debug)
                        {
                            Log.Debug("Zwift Authentication Challenge message: {Response}", data.ToHexString());
                        }
                        // The challenge goes to UI-thread subscribers and produces no
                        // characteristic value; the answer comes back as a
                        // SetAuthChallengeResponse command.
                        messenger.PublishOnUIThreadAsync(new ZwiftAuthChallengeReceivedMessage(ServiceInfo, DeviceType, data));
                    }
                    break;
            }

            return characteristicValue;
        }

        private void ProcessDevicePublicKeyResponse(byte[] bytes)
        {
            // The key follows the RideOn prefix and the response-start marker, so its offset is
            // the sum of their lengths. Extra trailing bytes also make the length check fail.
            var keyStartIndex = ZwiftConstants.RideOnMessageData.Length + ZwiftConstants.ResponseStartMessageData.Length;
            var devicePublicKeyBytes = bytes.Skip(keyStartIndex).ToArray();

            if (devicePublicKeyBytes.Length != 64)
                throw new ArgumentException("Key should be 64 bytes...");

            // This runs before _handShakeCompleted is set, and async processing waits for that
            // flag, so Decrypt is never reached before Initialise.
            zwiftCrypto.Initialise(devicePublicKeyBytes);

            if (Debug)
                Log.Debug($"Device Public Key - ${devicePublicKeyBytes.ToHexString()}");
        }

        /// <summary>
        /// Decrypt message before processing
        /// </summary>
        /// <param name="responseData">Data received by characteristic value change event <see cref="ZwiftAsyncCharacteristicChanged"/></param>
        /// <returns></returns>
        private byte[] DecryptMessage(byte[] responseData)
        {
            // A message shorter than 4 bytes yields a short nonce and empty ciphertext; any
            // exception from Decrypt is caught and logged by ZwiftAsyncCharacteristicChanged.
            var nonce = responseData.Take(4).ToArray();
            var encryptedBytes = responseData.Skip(4).ToArray();

            return zwiftCrypto.Decrypt(nonce, encryptedBytes);
        }

    }
}
