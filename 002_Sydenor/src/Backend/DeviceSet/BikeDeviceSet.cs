/*
 * Specialises the device set for a bike, with slots for power, speed-derived power, heart rate,
 * cadence, a controllable trainer and a remote control. SetSource wraps raw devices before storing
 * them: a speed-only device becomes a SpeedToPowerDevice, a controllable trainer becomes a
 * ResistanceController built with the virtual gear manager, and a remote-capable device becomes a
 * RemoteControlController made by the factory. Changing the trainer or remote slot also switches
 * virtual shifting, which ends up enabled only when the resistance controller supports virtual
 * gearing and a remote controller is set. Power samples map to the direct power slot when it is
 * filled and to the speed-to-power slot otherwise, and tire-size changes are pushed into an
 * existing speed-to-power wrapper.
 */
using System;
using System.Linq;
using Sydenor.Backend.Device;
using Sydenor.Backend.Device.Ble;
using Sydenor.Backend.Device.ClassicTrainers;
using Sydenor.Backend.Device.RemoteControl;
using Sydenor.Backend.Device.Shifting.VirtualGearing;
using Sydenor.Backend.Device.Tire;
using Sydenor.Backend.Device.Trainers;
using Sydenor.Backend.Storage;

namespace Sydenor.Backend.DeviceSet
{
    public class BikeDeviceSet : BaseDeviceSet, IDataSerializable<BikeDeviceSetData>
    {
        /// <summary>
        /// These flags are the set's SupportedSourceTypes.
        /// </summary>
        private const DeviceSourceType CyclingDeviceSet =
            DeviceSourceType.CyclingPower | DeviceSourceType.CyclingSpeedToPower | DeviceSourceType.HeartRate |
            DeviceSourceType.CyclingCadence | DeviceSourceType.CyclingControllable;

        private ClassicTrainerParameters classicTrainer;
        private TireSize tireSize;
        private readonly IVirtualGearManager virtualGearManager;
        private readonly IRemoteControlControllerFactory remoteControlControllerFactory;

        public BikeDeviceSet(IVirtualGearManager virtualGearManager,
            IRemoteControlControllerFactory remoteControlControllerFactory)
        {
            this.virtualGearManager = virtualGearManager ?? throw new ArgumentNullException(nameof(virtualGearManager));
            this.remoteControlControllerFactory = remoteControlControllerFactory ??
                                                  throw new ArgumentNullException(nameof(remoteControlControllerFactory));
        }

        public override SourceDeviceType Type => SourceDeviceType.BikeDeviceSet;

        public BikeDeviceSetData ToData()
        {
            return BikeDeviceSetData.From(this);
        }

        /// <summary>
        /// Either power slot is enough to start training.
        /// </summary>
        public override bool ReadyForTraining => PowerSource != null;

        public override DeviceSourceType SupportedSourceTypes => CyclingDeviceSet;

        public override void SetSource(DeviceSourceType type, AbstractDevice source)
        {
            switch (type)
            {
                case DeviceSourceType.CyclingPower:
                case DeviceSourceType.HeartRate:
                case DeviceSourceType.CyclingCadence:
                    DoSetSource(type, source);
                    break;
                case DeviceSourceType.CyclingSpeedToPower:
                    // A device that is already wrapped, or a null that clears the slot, is stored
                    // as given.
                    if (source is SpeedToPowerDevice || source == null)
                    {
                        DoSetSource(type, source);
                        break;
                    }

                    // A raw device is accepted only if it is a BaseDevice that reports Speed but
                    // not Power; for example, a speed sensor is wrapped, while a power meter
                    // throws.
                    if (!(source is BaseDevice baseDevice) || !CheckSetSpeedToPowerSource(baseDevice))
                    {
                        throw new ArgumentException(
                            $"Type {source.GetType()} not supported by {nameof(BikeDeviceSet)} " +
                            $"to be {type}",
                            nameof(source));
                    }

                    // The wrapper takes the ClassicTrainer and TireSize current at this moment;
                    // later tire-size changes reach it through InitTireSize in the TireSize
                    // setter.
                    DoSetSource(DeviceSourceType.CyclingSpeedToPower,
                        new SpeedToPowerDevice(baseDevice, ClassicTrainer, TireSize));
                    break;
                case DeviceSourceType.RemoteControl:
                    if (source == null)
                    {
                        // Once the remote is gone, virtual shifting is switched off because
                        // nothing is left to shift with.
                        DoSetSource(type, null);
                        if (ResistanceController is { SupportVirtualGearing: true })
                        {
                            ResistanceController.ShiftingController?.AllowVirtualShifting(false);
                        }

                        break;
                    }

                    // Only a BleDevice that supports the RemoteControl flag is accepted, and it is
                    // stored wrapped by the factory.
                    if (!(source is BleDevice sourceDevice) || !CanSetAsSource(sourceDevice, DeviceSourceType.RemoteControl))
                    {
                        throw new ArgumentException(
                            $"Type {source.GetType()} not supported by {nameof(BikeDeviceSet)} " +
                            "to be RemoteControlController", nameof(source));
                    }

                    DoSetSource(DeviceSourceType.RemoteControl,
                        remoteControlControllerFactory.CreateRemoteControlController(sourceDevice));
                    // Shifting is re-enabled only when the trainer supports virtual gearing and
                    // the factory produced a controller.
                    if (ResistanceController is { SupportVirtualGearing: true } && RemoteControlController != null)
                    {
                        ResistanceController.ShiftingController?.AllowVirtualShifting(true);
                    }

                    break;
                case DeviceSourceType.CyclingControllable:
                    // The remote slot is cleared before the trainer slot because both checks read
                    // ResistanceController, which is null once CyclingControllable is cleared.
                    if (source == null)
                    {
                        if (ResistanceController is { SupportVirtualGearing: true })
                        {
                            ResistanceController.ShiftingController?.AllowVirtualShifting(false);
                            DoSetSource(DeviceSourceType.RemoteControl, null);
                        }

                        // Also drops a remote that wraps the same device as the trainer being
                        // removed.
                        if (RemoteControlController?.Device.Equals(ResistanceController?.Device) ?? false)
                        {
                            DoSetSource(DeviceSourceType.RemoteControl, null);
                        }

                        DoSetSource(DeviceSourceType.CyclingControllable, null);
                        break;
                    }

                    if (!(source is BaseDevice controllableDevice) ||
                        !CanSetAsSource(controllableDevice, DeviceSourceType.CyclingControllable))
                    {
                        throw new ArgumentException(
                            $"Type {source.GetType()} not supported by {nameof(BikeDeviceSet)} " +
                            "to be ResistanceController", nameof(source));
                    }

                    // A new ResistanceController is built on every call, and its shifting is
                    // turned off at once and then set again below after the remote slot is
                    // settled.
                    DoSetSource(DeviceSourceType.CyclingControllable,
                        new ResistanceController(controllableDevice, virtualGearManager));
                    ResistanceController?.ShiftingController?.AllowVirtualShifting(false);

                    var supportsVirtualGearing = ResistanceController?.SupportVirtualGearing == true;
                    // Tells whether the trainer itself can also serve as the remote.
                    var sourceControllable = CanSetAsSource(controllableDevice, DeviceSourceType.RemoteControl);

                    // A remote-capable trainer replaces the current remote unless that remote
                    // already wraps this trainer, so a separate remote is swapped out here.
                    if (!Equals(RemoteControlController?.Device, controllableDevice) && sourceControllable)
                    {
                        DoSetSource(DeviceSourceType.RemoteControl,
                            remoteControlControllerFactory.CreateRemoteControlController(controllableDevice));
                    }

                    // A trainer with neither virtual gearing nor remote ability leaves no use for
                    // a remote, so it is cleared; with gearing but no remote ability, an existing
                    // separate remote is kept.
                    if (!supportsVirtualGearing && !sourceControllable)
                    {
                        DoSetSource(DeviceSourceType.RemoteControl, null);
                    }

                    // Worked case: a trainer that supports virtual gearing and the remote flag
                    // gets its own remote controller here and ends with shifting on.
                    ResistanceController?.ShiftingController?.AllowVirtualShifting(supportsVirtualGearing &&
                        RemoteControlController != null);
                    break;
                default:
                    throw new ArgumentException($"Type {type} not supported by {GetType().FullName}", nameof(type));
            }
        }

        /// <summary>
        /// Requires all four of power (either slot), heart rate, cadence and a resistance
        /// controller; a remote is not needed.
        /// </summary>
        public override bool IsDeviceSetComplete()
        {
            return PowerSource != null && HeartRateSource != null &&
                   CadenceSource != null && ResistanceController != null;
        }

        public bool IsPowerFromSpeed => PowerSource?.Type == SourceDeviceType.ClassicTrainer;

        /// <summary>
        /// A direct power source takes priority over speed-derived power.
        /// </summary>
        public AbstractDevice PowerSource =>
            GetSource(DeviceSourceType.CyclingPower) ?? GetSource(DeviceSourceType.CyclingSpeedToPower);

        public AbstractDevice HeartRateSource => GetSource(DeviceSourceType.HeartRate);

        public AbstractDevice RemoteControlSource => GetSource(DeviceSourceType.RemoteControl);

        public AbstractDevice CadenceSource => GetSource(DeviceSourceType.CyclingCadence);

        public ResistanceController ResistanceController =>
            GetSource(DeviceSourceType.CyclingControllable) as ResistanceController;

        public RemoteControlController RemoteControlController =>
            GetSource(DeviceSourceType.RemoteControl) as RemoteControlController;

        public ClassicTrainerParameters ClassicTrainer
        {
            get => classicTrainer;
            internal set
            {
                // The setter treats equal TrainerIds as no change, so setting null while the value
                // is already null returns quietly. Setting null over an existing value throws.
                if (classicTrainer?.TrainerId == value?.TrainerId)
                {
                    return;
                }

                classicTrainer = value ?? throw new ArgumentException("Unable to set ClassicTrainer to null value");
                SafeInvoke(deviceSetChanged, this);
            }
        }

        public TireSize TireSize
        {
            get => tireSize;
            internal set
            {
                // Names are compared case-insensitively, so the same size written in another case
                // is a no-op. A real change is pushed into any existing speed-to-power wrapper
                // before DeviceSetChanged is raised.
                if (string.Equals(tireSize?.Name, value?.Name, StringComparison.OrdinalIgnoreCase))
                {
                    return;
                }

                tireSize = value ?? throw new ArgumentException("Unable to set TireSize to null value");
                (GetSource(DeviceSourceType.CyclingSpeedToPower) as SpeedToPowerDevice)?.InitTireSize(value);
                SafeInvoke(deviceSetChanged, this);
            }
        }

        public bool VirtualShiftingCompatible => ResistanceController?.SupportVirtualGearing == true;

        protected override DeviceSourceType MapToSampleSourceType(SydenorAttribute type)
        {
            switch (type)
            {
                case SydenorAttribute.Speed:
                    return DeviceSourceType.CyclingSpeedToPower;
                case SydenorAttribute.Cadence:
                    return DeviceSourceType.CyclingCadence;
                case SydenorAttribute.Power:
                    // Power follows the direct power slot when one is filled; otherwise it is
                    // credited to the speed-to-power slot, so its samples are kept only from that
                    // wrapper.
                    if (GetSource(DeviceSourceType.CyclingPower) != null)
                    {
                        return DeviceSourceType.CyclingPower;
                    }

                    return DeviceSourceType.CyclingSpeedToPower;
                case SydenorAttribute.PowerBalance:
                case SydenorAttribute.AveragePower:
                case SydenorAttribute.MaximumPower:
                case SydenorAttribute.MinimumPower:
                    return DeviceSourceType.CyclingPower;
                default:
                    return base.MapToSampleSourceType(type);
            }
        }

        /// <summary>
        /// Offers the device to each slot in turn, and each slot is filled only if it is still
        /// empty. Power comes first, so a trainer that reports power takes the power slot before
        /// any cadence or heart-rate slot. Every fill raises DeviceSetChanged.
        /// </summary>
        protected override void SetNullSources(AbstractDevice device)
        {
            TrySetSourceIfNotSetYet(device, PowerSource, DeviceSourceType.CyclingPower);
            TrySetControllableIfNotSetYet(device);
            TrySetRemoteControllerIfNotSetYet(device);
            TrySetSourceIfNotSetYet(device, CadenceSource, DeviceSourceType.CyclingCadence);
            TrySetSourceIfNotSetYet(device, HeartRateSource, DeviceSourceType.HeartRate);
        }

        private void TrySetControllableIfNotSetYet(AbstractDevice source)
        {
            // A failure while wrapping the device is swallowed, so the remaining slots in
            // SetNullSources are still tried.
            try
            {
                if (ResistanceController == null && source is BaseDevice baseDevice &&
                    CanSetAsSource(baseDevice, DeviceSourceType.CyclingControllable))
                {
                    SetSourceInternal(new ResistanceController(baseDevice, virtualGearManager),
                        DeviceSourceType.CyclingControllable);
                }
            }
            catch (Exception)
            {
                // ignored
            }
        }

        private void TrySetRemoteControllerIfNotSetYet(AbstractDevice source)
        {
            // As with the trainer slot, a factory failure leaves the remote slot empty without
            // stopping the other fills.
            try
            {
                if (RemoteControlController != null || source is not BaseDevice baseDevice ||
                    !CanSetAsSource(baseDevice, DeviceSourceType.RemoteControl))
                {
                    return;
                }

                SetSourceInternal(remoteControlControllerFactory.CreateRemoteControlController(baseDevice),
                    DeviceSourceType.RemoteControl);
            }
            catch (Exception)
            {
                // ignored
            }
        }

        private static bool CheckSetSpeedToPowerSource(ISampleSource source)
        {
            // Null returns true, but SetSource calls this only with a non-null BaseDevice.
            return source == null || source is BaseDevice &&
                source.SupportedAttributes.Contains(SydenorAttribute.Speed) &&
                !source.SupportedAttributes.Contains(SydenorAttribute.Power);
        }
    }
}
