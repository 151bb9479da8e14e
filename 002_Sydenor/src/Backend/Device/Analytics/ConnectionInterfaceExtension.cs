namespace Sydenor.Backend.Device.Analytics
{
    public static class ConnectionInterfaceExtension
    {
        /// <summary>
        /// The interface name in lower case; None gives an empty string, which the sensor context drops.
        /// </summary>
        public static string ToContextAnalyticValue(this ConnectionInterface thiz) =>
            thiz == ConnectionInterface.None ? string.Empty : thiz.ToString().ToLowerInvariant();
    }
}
