/*
 * Keeps a position in the virtual gear list and turns shifts into target gear ratios for the
 * resistance controller. Shifting works only while ShiftingActive holds: the manager has gears,
 * the resistance mode is Sim, and AllowVirtualShifting(true) has been called. ShiftUp and
 * ShiftDown each move one index through SetGear, which builds the new VirtualGear, passes its
 * ratio to SetTargetGear and raises CurrentGearChanged. The gear starts at the middle index and is
 * reset there whenever the allowance changes; that reset sends no ratio and raises no event.
 */
using System;
using PeldaRia.Logging;
using NLog;

namespace Sydenor.Backend.Device.Shifting.VirtualGearing
{
    public sealed class ShiftingController : IShiftingController, IShiftingIndicator
    {
        private static readonly ILogger Log = SydenorLogger.GetLogger();

        private ResistanceController resistanceController;
        private IVirtualGearManager virtualGearManager;

        /// <summary>
        /// False at construction, so shifting stays inactive until it is explicitly allowed.
        /// </summary>
        private bool shiftingAllowed;

        public ShiftingController(ResistanceController resistanceController, IVirtualGearManager virtualGearManager)
        {
            this.resistanceController = resistanceController ?? throw new ArgumentNullException(nameof(resistanceController));
            this.virtualGearManager = virtualGearManager ?? throw new ArgumentNullException(nameof(virtualGearManager));
            // Always Sequential for this controller.
            ShiftingType = ShiftingType.Sequential;
            
            InitGear();
        }

        public VirtualGear CurrentGear { get; private set; }
        public event Action<bool> OnShiftingAllowedChanged;

        public bool ShiftingActive => GearsCount > 0
                                      && resistanceController.ResistanceMode == ResistanceMode.Sim
                                      && shiftingAllowed;

        public int GearsCount => virtualGearManager.GearsCount;

        public GearIndicator CurrentGearIndicator { get; private set; }
        public ShiftingType ShiftingType { get; }
        public event Action<GearIndicator, GearIndicator> CurrentGearChanged;

        public void AllowVirtualShifting(bool allow)
        {
            if (shiftingAllowed == allow)
            {
                return;
            }

            shiftingAllowed = allow;

            // Resets to the middle gear only if a gear already exists; with no gears CurrentGear
            // stays null.
            if (CurrentGear != null)
            {
                InitGear();
            }
            
            // Passes ShiftingActive rather than allow, so allowing shifting outside Sim mode or
            // with no gears reports false.
            OnShiftingAllowedChanged?.Invoke(ShiftingActive);
        }

        public bool SetGear(int index)
        {
            if (!ShiftingActive)
            {
                return false;
            }
            
            // Example: with 24 gears, indices 0 to 23 are accepted, while 24 is logged and
            // rejected.
            if (index < 0 || index >= virtualGearManager.GearsCount)
            {
                Log.Warn("Invalid gear index: {Index}. Index must be in range supported by virtualGearManager, [0 {MaxIndex}]", index, GearsCount - 1);
                return false;
            }
            
            var prevousGearIndicator = CurrentGearIndicator;
            
            CurrentGear = new VirtualGear(index, virtualGearManager.GearAtIndex(index), IsLastIndex(index));
            CurrentGearIndicator = new GearIndicator(index);
            resistanceController.SetTargetGear(CurrentGear.GearRatio);

            // ShiftingActive is read again after the resistance update. The event fires only when
            // the indicator differs under GearIndicator's != operator, and it passes the new
            // indicator first.
            if (prevousGearIndicator != CurrentGearIndicator && ShiftingActive)
            {
                CurrentGearChanged?.Invoke(CurrentGearIndicator, prevousGearIndicator);
            }
            

            return true;
        }

        public bool ShiftDown()
        {
            if (!ShiftingActive)
            {
                return false;
            }
            
            // An active state implies at least one gear, so this InitGear always sets a gear.
            if (CurrentGear == null)
            {
                InitGear();
            }

            // In first gear a downshift returns false without logging or raising an event.
            if (CurrentGear.IsFirst)
            {
                return false;
            }

            return SetGear(CurrentGear.Index - 1);
        }

        public bool ShiftUp()
        {
            if (!ShiftingActive)
            {
                return false;
            }
            
            if (CurrentGear == null)
            {
                InitGear();
            }

            if (CurrentGear.IsLast)
            {
                return false;
            }

            return SetGear(CurrentGear.Index + 1);
        }
        
        private bool IsLastIndex(int index) => index == GearsCount - 1;
        
        private void InitGear()
        {
            if (GearsCount == 0)
            {
                Log.Warn("No gears available");
                return;
            }
            
            // Integer division picks the middle: 24 gears start at index 12, 5 gears at index 2,
            // and 1 gear at index 0, which is both first and last.
            var index = GearsCount / 2;
            CurrentGear = new VirtualGear(index, virtualGearManager.GearAtIndex(index), IsLastIndex(index));
            CurrentGearIndicator = new GearIndicator(index);
        }
    }
}
