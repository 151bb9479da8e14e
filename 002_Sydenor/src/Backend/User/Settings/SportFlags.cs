/*
 * Obsolete bit flags for sports. Cycling and Running can be combined, which gives the value 3.
 */
using System;
using Sydenor.Backend.Workout.Search.Model;

namespace Sydenor.Backend.User.Settings
{
    [Obsolete]
    [Flags]
    public enum SportFlags
    {
        None = 0,
        Cycling = 1 << 0,
        Running = 1 << 1,
    }
}
