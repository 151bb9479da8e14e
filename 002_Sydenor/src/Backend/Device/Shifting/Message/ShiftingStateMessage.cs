/*
 * Immutable snapshot of whether shifting is active, the shifting type and the current gear; the
 * constructor does not check its arguments, so CurrentGear may be null.
 */
namespace Sydenor.Backend.Device.Shifting.Message
{
    public class ShiftingStateMessage
    {
        public ShiftingStateMessage(bool active, ShiftingType shiftingType, GearIndicator currentGear)
        {
            Active = active;
            CurrentGear = currentGear;
            ShiftingType = shiftingType;
        }

        public bool Active { get; }
        public GearIndicator CurrentGear { get; }
        public ShiftingType ShiftingType { get; }
    }
}
