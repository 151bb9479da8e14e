/*
 * Default gear table of 24 ascending ratios from 0.75 to 5.49, plus a tolerance constant for
 * comparing ratios.
 */
using System.Collections.Generic;

namespace Sydenor.Backend.Device.Shifting.VirtualGearing
{
    public static class VirtualGearConfig
    {
        public const double GearRationPrecision = 0.01;
        
        /// <summary>
        /// Each access builds a new array, so callers cannot change a shared table.
        /// </summary>
        public static IEnumerable<double> ZwiftVirtualGears => new[]
        {
            0.75, 0.87, 0.99, 1.11, 1.23, 1.38, 1.53, 1.68, 1.86, 2.04, 2.22, 2.40, 2.61, 2.82, 3.03,
            3.24, 3.49, 3.74, 3.99, 4.24, 4.54, 4.84, 5.14, 5.49
        };
    }
}
