/*
 * Gives Now as a TimeSpan, not a DateTime, so it is a duration.
 */
using System;

namespace PeldaRia.Utils.Clocks
{
    public interface IClock
    {
        TimeSpan Now { get; }
    }
}
