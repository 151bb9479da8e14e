/*
 * Table of virtual gear ratios with a count and a precision, mapping ratios to indices and back.
 */
using System.Collections.Generic;

namespace Sydenor.Backend.Device.Shifting.VirtualGearing
{
    public interface IVirtualGearManager
    {
        int GearsCount { get; }

        IEnumerable<double> GearRations { get; }

        double GearRationPrecision { get; }

        int IndexOf(double gearRatio);

        double GearAtIndex(int index);
    }
}
