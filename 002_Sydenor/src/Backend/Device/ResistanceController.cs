/*
 * Drives a controllable cycling trainer by sending sim-slope, target-power, virtual-gear and
 * training commands to the wrapped device, and tracks whether it is in Sim or Erg mode. Shifting
 * comes from one of two sources. One is a virtual-gearing controller built in the constructor when
 * the device accepts SetTargetGear. The other is an IShiftingIndicator service looked up on the
 * BLE device each time it connects. Changes of mode, shifting permission or indicator are
 * published as a ShiftingStateMessage. Gear changes are published as a CurrentGearChangedMessage
 * when the gear data fits the shifting type. Release and disposal unhook these events and reset
 * the mode to None.
 */
using System;
using Caliburn.Micro;
using NLog;
using Sydenor.Backend.Device.Ble;
using Sydenor.Backend.Device.Commands;
using Sydenor.Backend.Device.Extensions;
using Sydenor.Backend.Device.Logging;
using Sydenor.Backend.Device.Shifting;
using Sydenor.Backend.Device.Shifting.Message;
using Sydenor.Backend.Device.Shifting.VirtualGearing;
using IShiftingController = Sydenor.Backend.Device.Shifting.VirtualGearing.IShiftingController;
using IVirtualGearManager = Sydenor.Backend.Device.Shifting.VirtualGearing.IVirtualGearManager;
using ShiftingController = Sydenor.Backend.Device.Shifting.VirtualGearing.ShiftingController;
using ShiftingStateMessage = Sydenor.Backend.Device.Shifting.Message.ShiftingStateMessage;
using Sydenor.Backend.Training.Physics;
using PeldaRia.Logging;

namespace Sydenor.Backend.Device
{
	public class ResistanceController : SingleDeviceWrapper
	{
		private static readonly ILogger Log = SydenorLogger.GetLogger();

		private ResistanceMode resistanceMode;

		public ResistanceMode ResistanceMode
		{
			get
			{
				return resistanceMode;
			}
			// Publishes only on an actual change, so repeated SetTargetSlope calls while in Sim
			// send no extra state messages.
			private set
			{
				if (resistanceMode != value)
				{
					resistanceMode = value;
					PublishShiftingStateMessage();
				}
			}
		}

		public bool ShiftingIndicatorActive
		{
			get
			{
				// Shifting is shown only in Sim mode, so an Erg session always reports false. In
				// Sim, an active virtual-gearing controller is enough. Without one, internal
				// shifting counts when its type is not None.
				if (ResistanceMode == ResistanceMode.Sim)
				{
					IShiftingController shiftingController = ShiftingController;
					if (shiftingController == null || !shiftingController.ShiftingActive)
					{
						if (HasInternalShifting)
						{
							return ShiftingIndicator.ShiftingType != ShiftingType.None;
						}
						return false;
					}
					return true;
				}
				return false;
			}
		}

		public IShiftingController ShiftingController { get; private set; }

		public IShiftingIndicator ShiftingIndicator { get; private set; }

		public override SourceDeviceType Type => SourceDeviceType.ResistanceController;

		/// <summary>
		/// Each Support flag asks the device on every read whether it accepts the matching command
		/// type.
		/// </summary>
		public bool SupportTargetPowerMode => base.Device.SupportsCommands(CommandType.SetTargetPower);

		public bool SupportTargetSlopeMode => base.Device.SupportsCommands(CommandType.SetSimParameters);

		public bool SupportVirtualGearing => base.Device.SupportsCommands(CommandType.SetTargetGear);

		public ResistanceController(BaseDevice device, IVirtualGearManager virtualGearManager)
			: base(device)
		{
			// Construction fails for devices without the CyclingControllable source flag.
			// virtualGearManager is required only when virtual gearing is supported.
			if (!base.Device.DeviceInfo.SupportedSourceTypes.HasFlag(DeviceSourceType.CyclingControllable))
			{
				throw new ArgumentException("Device does not support resistance control");
			}
			Log.Info<bool>("ResistanceController ctor: SupportVirtualGearing {}, ", SupportVirtualGearing);
			if (SupportVirtualGearing)
			{
				if (virtualGearManager == null)
				{
					throw new ArgumentNullException("virtualGearManager");
				}
				// One ShiftingController object serves as both controller and indicator.
				// TryInitShiftingIndicator and HasInternalShifting test for that shared object to
				// tell virtual gearing from internal shifting.
				ShiftingController shiftingController = new ShiftingController(this, virtualGearManager);
				ShiftingController = shiftingController;
				ShiftingController.OnShiftingAllowedChanged += OnShiftingAllowedChanged;
				ShiftingIndicator = shiftingController;
				ShiftingIndicator.CurrentGearChanged += CurrentGearChanged;
			}
			// For BLE devices the indicator is looked up now if already connected, and again on
			// each later connection.
			if (base.Device is BleDevice bleDevice)
			{
				if (device.IsConnected)
				{
					Log.Info("ResistanceController ctor: device.IsConnected true");
					TryInitShiftingIndicator(bleDevice);
				}
				bleDevice.ConnectionStatusChanged += BleDeviceOnConnectionStatusChanged;
			}
			// The initial state is published even without any shifting source, giving subscribers
			// a message with ShiftingType.None.
			PublishShiftingStateMessage();
		}

		private void OnShiftingAllowedChanged(bool active)
		{
			PublishShiftingStateMessage();
		}

		private void PublishShiftingStateMessage()
		{
			Log.Info<ShiftingType?>("ResistanceController::PublishShiftingStateMessage: Shifting message created with type {}", ShiftingIndicator?.ShiftingType);
			// With no indicator, the message carries ShiftingType.None and a null gear indicator.
			messenger.PublishOnBackgroundThread(new ShiftingStateMessage(ShiftingIndicatorActive, ShiftingIndicator?.ShiftingType ?? ShiftingType.None, ShiftingIndicator?.CurrentGearIndicator));
		}

		private void TryInitShiftingIndicator(BleDevice bleDevice)
		{
			// Virtual gearing takes precedence. Once the controller is the indicator, no BLE
			// service is looked up.
			if (ShiftingIndicator is IShiftingController)
			{
				return;
			}
			if (ShiftingIndicator != null)
			{
				Log.Info("ResistanceController::TryInitShiftingIndicator: ShiftingIndicator reassigned");
				// The old handler is removed before the indicator is replaced, so a reconnect does
				// not leave two subscriptions.
				ShiftingIndicator.CurrentGearChanged -= CurrentGearChanged;
			}
			ShiftingIndicator = bleDevice.GetService<IShiftingIndicator>();
			if (ShiftingIndicator != null)
			{
				Log.Info("ResistanceController::TryInitShiftingIndicator: Service implements IShiftingIndicator");
				ShiftingIndicator.CurrentGearChanged += CurrentGearChanged;
			}
			else
			{
				Log.Info("ResistanceController::TryInitShiftingIndicator: ShiftingIndicator is null. Any service implements IShiftingIndicator");
			}
			PublishShiftingStateMessage();
		}

		private void CurrentGearChanged(GearIndicator targetGear, GearIndicator previousGear)
		{
			// Gear events arriving after disposal are dropped with a warning.
			if (Disposed)
			{
				Log.Warn("Device is disposed, ignoring gear change event");
				return;
			}
			Log.Info("ResistanceController::CurrentGearChanged: event received");
			try
			{
				ShiftingType shiftingType = ShiftingIndicator.ShiftingType;
				// Both gears must match the shifting type. A mismatch, including a null gear,
				// sends a full state refresh instead of a gear-change message.
				if (!IsGearCompatibleWithShiftingType(targetGear, shiftingType) || !IsGearCompatibleWithShiftingType(previousGear, shiftingType))
				{
					Log.Info<ShiftingType>("ResistanceController::CurrentGearChanged: incompatible gear payload for shifting type {ShiftingType}, publishing state refresh instead.", shiftingType);
					PublishShiftingStateMessage();
				}
				else
				{
					messenger.PublishOnBackgroundThread(new CurrentGearChangedMessage(shiftingType, targetGear, previousGear));
				}
			}
			catch (Exception ex)
			{
				// The exception is logged and not rethrown, so it does not propagate back into the
				// raiser of the gear event.
				Log.Once(Device, ex.Message).Error(ex, "[{Device}] Error while processing gear state change, error: {Message}", Device.DeviceInfo.ToLogObject(), ex.Message);
			}
		}

		private static bool IsGearCompatibleWithShiftingType(GearIndicator gear, ShiftingType shiftingType)
		{
			if (gear == null)
			{
				return false;
			}
			// Sequential shifting expects FrontGearIndex -1, and front-and-rear expects any other
			// index. A gear with FrontGearIndex 1 passes for FronAndRear but fails for Sequential.
			// Every other shifting type fails.
			return shiftingType switch
			{
				ShiftingType.Sequential => gear.FrontGearIndex == -1, 
				ShiftingType.FronAndRear => gear.FrontGearIndex != -1, 
				_ => false, 
			};
		}

		private void BleDeviceOnConnectionStatusChanged(object sender, DeviceConnectionStatus status)
		{
			if (status == DeviceConnectionStatus.Connected && Device is BleDevice bleDevice)
			{
				TryInitShiftingIndicator(bleDevice);
			}
		}

		public bool SetTargetSlope(RiderPhysics model, double slope, double draftingFactor = 0, double forceReductionCoefficient = 1.0, bool flattenSlope = true)
		{
			if (!SupportTargetSlopeMode)
			{
				return false;
			}
			// The mode switches to Sim before the command is sent, so it changes even when
			// SendCommand returns false.
			ResistanceMode = ResistanceMode.Sim;
			if (flattenSlope)
			{
				slope = RiderPhysics.FlattenSlope(slope);
			}
			// cw comes from the slope after optional flattening but before the force reduction
			// below. It is then scaled by the coefficient too: cw 0.4 with coefficient 0.5 sends
			// 0.2.
			double cw = model.GetCw(slope, draftingFactor);
			// The force reduction coefficient scales the slope asymmetrically. With 0.5, a slope of 4 becomes 2, while -4
			// becomes -4 × 1.5 = -6. With 1, the slope is unchanged.
			slope = ((!(slope > 0.0)) ? (slope * (2.0 - forceReductionCoefficient)) : (slope * forceReductionCoefficient));
			SimModeParameters parameters = new SimModeParameters(slope, forceReductionCoefficient * cw);
			Command message = CommandFactory.SetSimModeParam(parameters);
			return base.Device.SendCommand(message);
		}

		public bool SetTargetPower(double power)
		{
			if (!SupportTargetPowerMode)
			{
				return false;
			}
			// The cast truncates toward zero, so 249.9 W is sent as 249.
			ResistanceMode = ResistanceMode.Erg;
			Command message = CommandFactory.SetTargetPower((int)power);
			return base.Device.SendCommand(message);
		}

		public bool SetTargetGear(double gearRatio)
		{
			// Gear changes are refused outside Sim mode, so after SetTargetPower this returns
			// false until SetTargetSlope runs again.
			if (!SupportVirtualGearing || ResistanceMode != ResistanceMode.Sim)
			{
				return false;
			}
			Command message = CommandFactory.SetTargetGear(gearRatio);
			return base.Device.SendCommand(message);
		}

		public bool StartTraining()
		{
			Command message = CommandFactory.StartTraining();
			return base.Device.SendCommand(message);
		}

		public bool PauseTraining()
		{
			Command message = CommandFactory.PauseTraining();
			return base.Device.SendCommand(message);
		}

		public bool ResumeTraining()
		{
			Command message = CommandFactory.ResumeTraining();
			return base.Device.SendCommand(message);
		}

		public bool StopTraining(Action onComplete = null)
		{
			// The wrapper lets onComplete be null. The callback runs whenever the command invokes
			// its completion delegate.
			Command message = CommandFactory.StopTraining(delegate
			{
				onComplete?.Invoke();
			});
			return base.Device.SendCommand(message);
		}

		protected internal override void Release()
		{
			// Release also tears down shifting through DoDisposeManaged, removing this
			// controller's event subscriptions.
			base.Release();
			DoDisposeManaged();
		}

		protected override void DoDisposeManaged()
		{
			// Handlers are removed before the controller and indicator are disposed.
			if (ShiftingIndicator != null)
			{
				ShiftingIndicator.CurrentGearChanged -= CurrentGearChanged;
			}
			if (ShiftingController != null)
			{
				ShiftingController.OnShiftingAllowedChanged -= OnShiftingAllowedChanged;
			}
			if (ShiftingController is IDisposable disposableController)
			{
				disposableController.Dispose();
			}
			ShiftingController = null;
			if (ShiftingIndicator is IDisposable disposableIndicator)
			{
				disposableIndicator.Dispose();
			}
			ShiftingIndicator = null;
			if (base.Device is BleDevice bleDevice)
			{
				bleDevice.ConnectionStatusChanged -= BleDeviceOnConnectionStatusChanged;
			}
			// Resetting the mode publishes a final state message unless the mode was already None.
			// By then the indicator is null, so that message reports no shifting.
			ResistanceMode = ResistanceMode.None;
			base.DoDisposeManaged();
		}

		public bool HasInternalShifting
		{
			get
			{
				IShiftingIndicator shiftingIndicator = ShiftingIndicator;
				if (shiftingIndicator == null)
				{
					return false;
				}
				// True only for a device-provided indicator. The virtual-gearing controller does
				// not count as internal shifting.
				return !(shiftingIndicator is IShiftingController);
			}
		}
	}
}
