/*
 * Keeps one GATT service's characteristics, capabilities and decoded values, and tracks the
 * commands sent through it until their answers come back. A command goes through
 * ProcessBasicCommand, which stores a CommandWrapper before the write goes out and drops it again
 * if the write cannot be sent. The subclass's answer handler takes the oldest matching wrapper
 * with GetAndRemoveCommand or RemoveAndInvokeCommandSuccess. Release fails whatever is still
 * waiting. Decoded values are stored in Values and raised through ValueRecorded. State changes
 * reach the device only when the state really changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NLog;
using Sydenor.Backend.Device.Ble.Characteristic;
using Sydenor.Backend.Device.Ble.HwInterface;
using Sydenor.Backend.Device.Commands;
using Sydenor.Backend.Device.Logging;
using PeldaRia.Logging;

namespace Sydenor.Backend.Device.Ble.Service
{
    public delegate void ServiceStateChanged(BleService service, ServiceState state);

    public delegate void ServiceCapabilitiesUpdated(BleService service);

    public delegate void CharacteristicChangedCallback(BleService service, BaseCharacteristicValue value);

    /// <summary>
    /// A command waiting for the device's answer on a characteristic.
    /// </summary>
    public class CommandWrapper
    {
        public CommandWrapper(Command command, BleCharacteristicInfo characteristic)
        {
            Command = command;
            Characteristic = characteristic;
        }

        public Command Command { get; }
        public BleCharacteristicInfo Characteristic { get; }
    }

    /// <summary>
    /// One GATT service of a BLE device. A subclass picks its characteristics once they are
    /// discovered, decodes their values into recorded attributes and turns commands into writes.
    /// The service is Ready once CheckState holds; the device learns of state and capability
    /// changes through the callbacks it hands in.
    /// </summary>
    public abstract class BleService
    {
        private static readonly ILogger Log = SydenorLogger.GetLogger();

        protected readonly IDeviceEnvironment settings;
        protected readonly IBleHwInterface hwInterface;
        private readonly ServiceStateChanged serviceStateChanged;
        private readonly ServiceCapabilitiesUpdated serviceCapabilitiesUpdated;
        /// <summary>
        /// Kept in the order the commands were sent, so the first match is the oldest.
        /// </summary>
        private readonly List<CommandWrapper> pendingCommands = new();
        /// <summary>
        /// Holds the last value recorded for each attribute.
        /// </summary>
        private readonly Dictionary<SydenorAttribute, double> values = new();
        private ServiceState state = ServiceState.Discovering;

        protected BleService(BleServiceInfo service, IDeviceEnvironment settings, IBleHwInterface hwInterface,
            ServiceStateChanged serviceStateChanged, ServiceCapabilitiesUpdated serviceCapabilitiesUpdated,
            FixType fixesToApply = FixType.None)
        {
            ServiceInfo = service ?? throw new ArgumentNullException(nameof(service));
            this.settings = settings;
            this.hwInterface = hwInterface;
            this.serviceStateChanged = serviceStateChanged;
            this.serviceCapabilitiesUpdated = serviceCapabilitiesUpdated;
            FixesToApply = fixesToApply;
        }

        public event CharacteristicChangedCallback CharacteristicChanged;

        /// <summary>
        /// Raised for every decoded value, in the attribute's own unit.
        /// </summary>
        public event Action<BleService, SydenorAttribute, double> ValueRecorded;

        public BleServiceInfo ServiceInfo { get; }

        public FixType FixesToApply { get; }

        public CommandType SupportedCommands { get; private set; }

        public DeviceSourceType SupportedSourceTypes { get; private set; }

        public HashSet<SydenorAttribute> SupportedAttributes { get; } = new();

        public IReadOnlyDictionary<SydenorAttribute, double> Values => values;

        public ServiceState State
        {
            get => state;
            protected set
            {
                // Setting the current state again notifies nobody.
                if (state == value)
                {
                    return;
                }

                state = value;
                serviceStateChanged?.Invoke(this, value);
            }
        }

        public bool IsReady => State == ServiceState.Ready;

        /// <summary>
        /// Every bit of the type must be supported, and None never is. For example, with Supported
        /// = A|B, asking for A|C gives false.
        /// </summary>
        public bool SupportsCommand(CommandType type) => type != CommandType.None && (SupportedCommands & type) == type;

        /// <summary>
        /// Asks the radio for the characteristics; the subclass then picks its own.
        /// </summary>
        public void Start()
        {
            hwInterface.DiscoverCharacteristics(ServiceInfo, (_, response) =>
            {
                // A failed or empty discovery marks the service Failed before the subclass sees
                // it.
                if (!response.IsSuccess || response.Data == null)
                {
                    State = ServiceState.Failed;
                    return;
                }

                CharacteristicsDiscovered(response);
                // CheckState may not hold yet. CheckAndSetState is protected, so a subclass can
                // call it again once its later steps, such as subscriptions, finish.
                if (State != ServiceState.Failed)
                {
                    CheckAndSetState();
                }
            });
        }

        /// <summary>
        /// The base handles no command: it answers NotSupported.
        /// </summary>
        public virtual bool SendCommand(Command command)
        {
            command?.InvokeAction(CommandResponseCode.NotSupported);
            return false;
        }

        protected abstract void CharacteristicsDiscovered(BleResponse<List<BleCharacteristicInfo>> response);

        protected abstract bool CheckState();

        protected abstract BleCharacteristicInfo GetCharacteristicForCommandType(CommandType type);

        protected void CheckAndSetState()
        {
            // Failed is never left through this path.
            if (State != ServiceState.Failed && CheckState())
            {
                State = ServiceState.Ready;
            }
        }

        protected void AddSupportedCommand(CommandType type)
        {
            // Flags only accumulate here and are never cleared.
            SupportedCommands |= type;
        }

        /// <summary>
        /// Adds the attribute and source type; the device hears of it only when something is new
        /// and notify is set.
        /// </summary>
        protected void CheckAndAddCapabilities(SydenorAttribute attribute, DeviceSourceType sourceType, bool notify = true)
        {
            // None is never added as an attribute, but a new source type alone still counts as new
            // and notifies.
            var added = attribute != SydenorAttribute.None && SupportedAttributes.Add(attribute);
            if (!SupportedSourceTypes.HasFlag(sourceType))
            {
                SupportedSourceTypes |= sourceType;
                added = true;
            }

            if (added && notify)
            {
                serviceCapabilitiesUpdated?.Invoke(this);
            }
        }

        protected void RecordValue(SydenorAttribute attribute, double value)
        {
            // Stored before the event, so handlers already see the new value in Values.
            values[attribute] = value;
            ValueRecorded?.Invoke(this, attribute, value);
        }

        protected void InvokeCharacteristicChanged(BaseCharacteristicValue value)
        {
            CharacteristicChanged?.Invoke(this, value);
        }

        /// <summary>
        /// Decodes a frame. A failed read or a frame that cannot be decoded gives no value.
        /// </summary>
        protected CommandResponseCode CheckCharacteristicResponse<T>(BleCharacteristicInfo characteristic,
            BleResponse<byte[]> response, Func<BleCharacteristicInfo, BleResponse<byte[]>, T> parse, out T value)
            where T : BaseCharacteristicValue
        {
            value = null;
            if (response == null || !response.IsSuccess)
            {
                // A null or failed response gives OperationFailed. An exception from parse, or a
                // null result, gives UnexpectedResult.
                return CommandResponseCode.OperationFailed;
            }

            try
            {
                value = parse(characteristic, response);
            }
            catch (Exception e)
            {
                Log.Warn(e, "[{Device}] Cannot decode characteristic value: {Message}", characteristic.ToLogObject(), e.Message);
                return CommandResponseCode.UnexpectedResult;
            }

            return value?.ToDeviceCommandResponseCode() ?? CommandResponseCode.UnexpectedResult;
        }

        protected void ReadCharacteristic(BleCharacteristicInfo characteristic, CharacteristicReadCallback read)
        {
            hwInterface.ReadCharacteristic(characteristic, read);
        }

        protected void SubscribeCharacteristic(BleCharacteristicInfo characteristic, CharacteristicSubscribedCallback subscribed,
            CharacteristicReadCallback notified, bool forceNotification = false)
        {
            hwInterface.SubscribeCharacteristic(characteristic, subscribed, notified, forceNotification);
        }

        /// <summary>
        /// Fails the waiting command, if any, with the code.
        /// </summary>
        protected static void InvokeError(CommandWrapper wrapper, CommandResponseCode code)
        {
            wrapper?.Command.InvokeAction(code);
        }

        protected bool WriteCharacteristic(BleCharacteristicInfo characteristic, byte[] data, BleCharacteristicWriteType writeType,
            CharacteristicWroteCallback wrote = null)
        {
            // Returns false without calling wrote, so the caller must handle the false result
            // itself.
            if (characteristic == null || data == null || State == ServiceState.Failed)
            {
                return false;
            }

            return WriteCharacteristicRaw(characteristic, data, writeType, wrote);
        }

        protected bool WriteCharacteristicRaw(BleCharacteristicInfo characteristic, byte[] data, BleCharacteristicWriteType writeType,
            CharacteristicWroteCallback wrote)
        {
            // True only means the write was handed to the radio. Whether it succeeded comes
            // through wrote.
            if (hwInterface == null || hwInterface.IsDisposed)
            {
                return false;
            }

            hwInterface.WriteCharacteristic(characteristic, data, writeType, wrote);
            return true;
        }

        protected bool WriteControlResistance(BleCharacteristicInfo characteristic, byte[] data, CharacteristicWroteCallback wrote) =>
            WriteControlResistance(characteristic, data, BleCharacteristicWriteType.WriteWithResponse, wrote);

        protected bool WriteControlResistance(BleCharacteristicInfo characteristic, byte[] data, BleCharacteristicWriteType writeType,
            CharacteristicWroteCallback wrote) =>
            WriteCharacteristic(characteristic, data, writeType, wrote);

        /// <summary>
        /// A resistance value is sent only when it differs from the one the device holds.
        /// </summary>
        protected static bool NeedsSendResistance<T>(T onDevice, T newValue) where T : class => !Equals(onDevice, newValue);

        /// <summary>
        /// The characteristic for the command when the service is ready and supports it, else null.
        /// </summary>
        protected BleCharacteristicInfo CheckServiceCanSendCommand(Command command)
        {
            if (command == null || !IsReady || !SupportsCommand(command.Type))
            {
                return null;
            }

            return GetCharacteristicForCommandType(command.Type);
        }

        /// <summary>
        /// Queues the command against its characteristic, builds the device parameters from the
        /// command's own and hands both to send. Parameters that cannot be built fail the command.
        /// </summary>
        protected bool ProcessBasicCommand<TIn, TParam>(Command command, BleCharacteristicInfo characteristic,
            Func<TIn, TParam> convert, Func<Command, BleCharacteristicInfo, TParam, bool> send)
        {
            TParam parameters;
            try
            {
                // The cast sits inside the try, so a parameter of the wrong type fails the command
                // with InvalidParameter, just as a throwing convert does. In both cases nothing is
                // queued.
                parameters = convert((TIn)command.Parameters);
            }
            catch (Exception e)
            {
                Log.Warn(e, "[{Service}] Invalid parameters for {Command}", ServiceInfo.ToLogObject(), command);
                command.InvokeAction(CommandResponseCode.InvalidParameter);
                return false;
            }

            return ProcessBasicCommand(command, characteristic, () => parameters, send);
        }

        protected bool ProcessBasicCommand<TParam>(Command command, BleCharacteristicInfo characteristic,
            Func<dynamic, TParam> convert, Func<Command, BleCharacteristicInfo, TParam, bool> send) =>
            ProcessBasicCommand<object, TParam>(command, characteristic, p => convert(p), send);

        protected bool ProcessBasicCommand<TParam>(Command command, BleCharacteristicInfo characteristic,
            Func<TParam> create, Func<Command, BleCharacteristicInfo, TParam, bool> send)
        {
            // The wrapper, send and the later removal all use the command that Apply returns.
            command = BleCommandFix.Apply(FixesToApply, command);
            // Stored before send runs, so the answer handler can find it whenever the answer
            // arrives.
            pendingCommands.Add(new CommandWrapper(command, characteristic));
            var sent = send(command, characteristic, create());
            if (!sent)
            {
                // Only the record is removed. The command's action is not called here.
                RemoveCommand(command);
            }

            return sent;
        }

        protected bool ProcessBasicCommand(Command command, BleCharacteristicInfo characteristic,
            Func<BleCharacteristicInfo, bool> send)
        {
            // This overload applies no fix and builds no parameters.
            pendingCommands.Add(new CommandWrapper(command, characteristic));
            var sent = send(characteristic);
            if (!sent)
            {
                RemoveCommand(command);
            }

            return sent;
        }

        /// <summary>
        /// The oldest command waiting on the characteristic (of the type, when given).
        /// </summary>
        protected CommandWrapper GetAndRemoveCommand(BleCharacteristicInfo characteristic, CommandType? type = null)
        {
            // Matches the characteristic by Equals. For example, with commands X then Y waiting on
            // one characteristic, a type of Y returns the second wrapper, and no type returns the
            // first.
            var pending = pendingCommands.FirstOrDefault(p =>
                Equals(p.Characteristic, characteristic) && (type == null || p.Command.Type == type));
            if (pending != null)
            {
                pendingCommands.Remove(pending);
            }

            return pending;
        }

        protected void RemoveAndInvokeCommandSuccess(Command command, BleCharacteristicInfo characteristic, object data = null)
        {
            // When nothing is waiting, the given command itself receives the success. When a match
            // is found, it is the oldest waiting command of that type, which may be a different
            // object.
            var pending = GetAndRemoveCommand(characteristic, command?.Type);
            (pending?.Command ?? command)?.InvokeSuccessAction(data);
        }

        private void RemoveCommand(Command command)
        {
            pendingCommands.RemoveAll(p => p.Command == command);
        }

        /// <summary>
        /// Commands still waiting when the device goes away fail.
        /// </summary>
        public virtual void Release()
        {
            // The list is copied and cleared before any callback runs. Commands sent from inside
            // those callbacks stay waiting and are not failed in this pass.
            var pending = pendingCommands.ToList();
            pendingCommands.Clear();
            pending.ForEach(p => p.Command.InvokeAction(CommandResponseCode.OperationFailed));
        }
    }
}
