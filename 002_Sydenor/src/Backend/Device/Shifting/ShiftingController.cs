/*
 * Keeps a virtual gear selection for a trainer and turns shift requests into target-gear commands
 * on the resistance controller. The shifting state is worked out on every read from the gear
 * count, the device's command support, an allow flag and whether the resistance mode is Sim. Gear
 * changes are accepted only in the Active state. Direct SetGear calls, ShiftUp, ShiftDown and
 * remote-control messages all reach SetGear, which builds the new VirtualGear, sends its ratio and
 * raises change notifications. Both allow-flag changes and resistance-mode changes go through
 * HandleStateChange, which publishes the resulting state.
 */
using System;
using Caliburn.Micro;
using Sydenor.Backend.Device.Ble.Wahoo;
using Sydenor.Backend.Device.Commands;
using Sydenor.Backend.Device.RemoteControl;
using PeldaRia.Logging;
using NLog;

namespace Sydenor.Backend.Device.Shifting
{
    public sealed class ShiftingController : EventAggregatorSubscriber, IShiftingController, IHandle<RemoteControlCommandReceivedMessage>
    {
        private static readonly ILogger Log = SydenorLogger.GetLogger();
        
        private ResistanceController resistanceController;
        private IVirtualGearManager virtualGearManager;
        private bool virtualShiftingAllowed;
        private bool disposed;
        
        public ShiftingController(ResistanceController resistanceController,
            IVirtualGearManager virtualGearManager,
            IEventAggregator messenger)
            : base(messenger, true)
        {
            this.resistanceController = resistanceController ?? throw new ArgumentNullException(nameof(resistanceController));
            this.virtualGearManager = virtualGearManager ?? throw new ArgumentNullException(nameof(virtualGearManager));

            this.resistanceController.OnResistanceModeChanged += OnResistanceModeChanged;
            
            // When the manager reports no gears, CurrentGear stays null here, and
            // HandleStateChange tries the initialization again later.
            if(GearsCount != 0)
            {
                CurrentGear = InitGear();
            }
        }

        public void AllowVirtualShifting(bool allow)
        {
            // Passing the value already held is ignored, so a state message is published only when
            // the flag actually flips.
            if (disposed || virtualShiftingAllowed == allow)
            {
                return;
            }

            virtualShiftingAllowed = allow;
            HandleStateChange();
        }

        /// <summary>
        /// The checks run in a fixed order and the first one that fails decides the result. For
        /// example, a device without SetTargetGear support reports NotSupported even when shifting
        /// is disallowed.
        /// </summary>
        public ShiftingState State
        {
            get
            {
                if(disposed)
                {
                    return ShiftingState.None;
                }

                if(GearsCount == 0) 
                {
                    return ShiftingState.NotSupported;
                }
                
                if (!resistanceController.Device.SupportsCommands(CommandType.SetTargetGear))
                {
                    return ShiftingState.NotSupported;
                }

                if(!virtualShiftingAllowed) 
                {
                    return ShiftingState.NotAllowed;
                }
                
                if(resistanceController.ResistanceMode != ResistanceMode.Sim)
                {
                    return ShiftingState.NotActive;
                }

                return ShiftingState.Active;
            }
        }
        
        public event Action<VirtualGear, VirtualGear> OnVirtualGearChanged;

        public VirtualGear CurrentGear { get; private set; }

        public bool ShiftingActive => State == ShiftingState.Active;

        public int GearsCount => virtualGearManager.GearsCount;

        public bool SetGear(int index)
        {
            if (!ShiftingActive)
            {
                return false;
            }
            
            if (index < 0 || index >= virtualGearManager.GearsCount)
            {
                Log.Warn("Invalid gear index: {Index}. Index must be in range supported by virtualGearManager, [0 {MaxIndex}]", index, GearsCount - 1);
                return  false;
            }
            
            var previousGear = CurrentGear;
            // IsLast comes from the index. With 10 gears, only index 9 is marked last.
            CurrentGear = new VirtualGear(index, virtualGearManager.GearAtIndex(index), IsLastIndex(index));
            // The ratio is sent even when the same gear is selected again. The change notification
            // fires only when the new gear compares unequal to the previous one.
            resistanceController.SetTargetGear(CurrentGear.GearRatio);
            
            if (previousGear != CurrentGear)
            {
                InvokeVirtualGearChanged(CurrentGear, previousGear);
            }
            
            return true;
        }
        
        public bool ShiftUp()
        {
            if (!ShiftingActive)
            {
                return false;
            }
            
            // Shifting up lowers the index, for example from 5 to 4. At the first gear, IsFirst
            // short-circuits and false is returned without calling SetGear.
            return !CurrentGear.IsFirst && SetGear(CurrentGear.Index - 1);
        }

        public bool ShiftDown()
        {
            if (!ShiftingActive)
            {
                return false;
            }
            
            // Shifting down raises the index and stops at GearsCount - 1, which is the gear
            // flagged IsLast.
            return !CurrentGear.IsLast && SetGear(CurrentGear.Index + 1);
        }
        
        protected override void DoDisposeManaged()
        {
            base.DoDisposeManaged();

            // The handler is detached before the reference is cleared, so mode changes no longer
            // reach this instance.
            resistanceController.OnResistanceModeChanged -= OnResistanceModeChanged;
            resistanceController = null;
            virtualGearManager = null;
        }

        void IHandle<RemoteControlCommandReceivedMessage>.Handle(RemoteControlCommandReceivedMessage message)
        {
            // Remote commands are dropped while shifting is inactive. Command types other than the
            // two shift commands fall through the switch unchanged.
            if (!ShiftingActive)
            {
                return;
            }

            switch (message.Command)
            {
                case RemoteControlCommandType.ShiftUp:
                    if (!CurrentGear.IsFirst)
                    {
                        ShiftUp();
                    }
                    break;
                
                case RemoteControlCommandType.ShiftDown:
                    if (!CurrentGear.IsLast)
                    {
                        ShiftDown();
                    }
                    break;
            }
        }
        
        private bool IsLastIndex(int index)
        {
            return index == GearsCount - 1;
        }
        
        private void InvokeVirtualGearChanged(VirtualGear currentGear, VirtualGear previousGear)
        {
            // The event receives the previous gear first and the current gear second, the reverse
            // of this method's parameter order.
            OnVirtualGearChanged?.Invoke(previousGear, currentGear);
            messenger.PublishOnUIThread(new ShiftingStateMessage(ShiftingState.Active, currentGear, previousGear));
        }

        private void OnResistanceModeChanged(ResistanceMode _)
        {
            HandleStateChange();
        }

        private void HandleStateChange()
        {
            // This is read before the null check below. If CurrentGear is first created there, the
            // published message still carries a null gear.
            var activeGear = 
                State == ShiftingState.Active ? 
                    CurrentGear :
                    null;

            if (CurrentGear == null && GearsCount != 0)
            {
                CurrentGear = InitGear();
            }
            
            messenger.PublishOnBackgroundThread(new ShiftingStateMessage(State, activeGear, null));
        }

        private VirtualGear InitGear()
        {
            // Integer division picks the middle gear: both 10 and 11 gears start at index 5.
            var initIndex = GearsCount / 2;
            return new VirtualGear(initIndex, virtualGearManager.GearAtIndex(initIndex), IsLastIndex(initIndex));
        }
    }
}
