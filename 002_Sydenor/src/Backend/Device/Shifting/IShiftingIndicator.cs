/*
 * Current gear display and shifting type, with an event carrying two gear indicators on each
 * change.
 */
using System;

namespace Sydenor.Backend.Device.Shifting
{
    public interface IShiftingIndicator
    {
        GearIndicator CurrentGearIndicator { get; }

        ShiftingType ShiftingType { get; }

        event Action<GearIndicator, GearIndicator> CurrentGearChanged;
    }
}
