/*
 * Flags filter where All is 0, meaning no bit set; combine the other members with |.
 */
using System;

namespace Sydenor.UI.UIToolkit.Training.DetailedRiders
{
    [Flags]
    public enum DetailedRidersWidgetFilter
    { // Bit shift
        All = 0,
        Friends = 1 << 0,
        Men = 1 << 1,
        Women = 1 << 2
    }
}
