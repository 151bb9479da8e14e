using System;

namespace Sydenor.Backend.Device
{
    /// <summary>
    /// Marks what belongs to the running mode, which the app no longer offers.
    /// </summary>
    [AttributeUsage(AttributeTargets.All)]
    public class ObsoleteRunningModeAttribute : Attribute
    {
    }
}
