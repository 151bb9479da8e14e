/*
 * Virtual shifting control: shifting is allowed or blocked, gears are set by index or stepped up
 * and down with a bool result, and listeners hear when permission changes.
 */
using System;

namespace Sydenor.Backend.Device.Shifting.VirtualGearing
{
    public interface IShiftingController
    {
        public event Action<bool> OnShiftingAllowedChanged;

        public VirtualGear CurrentGear { get; }

        public bool ShiftingActive { get; }

        public int GearsCount{ get; }

        void AllowVirtualShifting(bool allow);

        bool SetGear(int index);
        
        bool ShiftUp();

        bool ShiftDown();
    }
}
