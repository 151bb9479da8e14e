/*
 * Carries a shifting state plus optional current and previous gears; GearChanged is true only for
 * an Active message whose two gears are both non-null and differ by value.
 */
namespace Sydenor.Backend.Device.Shifting
{
    public class ShiftingStateMessage
    {
        public ShiftingStateMessage(ShiftingState state, VirtualGear currentGear, VirtualGear previousGear)
        {
            State = state;
            CurrentGear = currentGear;
            PreviousGear = previousGear;
        }

        public ShiftingState State { get; }
        
        public bool GearChanged => (State == ShiftingState.Active) && (CurrentGear != null) && (PreviousGear != null) && (CurrentGear != PreviousGear);
        
        public VirtualGear CurrentGear { get; }
        
        public VirtualGear PreviousGear { get; }
    }
}
