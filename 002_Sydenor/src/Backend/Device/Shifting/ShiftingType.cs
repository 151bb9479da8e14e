/*
 * How gears shift: not at all, in one sequence, or front and rear.
 */
namespace Sydenor.Backend.Device.Shifting
{
    public enum ShiftingType
    {
        None = 0,
        Sequential = 1,
        FronAndRear = 2
    }
}
