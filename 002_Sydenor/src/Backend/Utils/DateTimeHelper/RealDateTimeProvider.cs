using System;

namespace Sydenor.Backend.Utils.DateTimeHelper
{
    /// <summary>
    /// The device's clock, in UTC.
    /// </summary>
    public class RealDateTimeProvider : ICurrentDateTimeProvider
    {
        public DateTime GetNow() => DateTime.UtcNow;

        public long UnixTimeMilliseconds() => DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
    }
}
