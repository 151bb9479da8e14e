namespace Sydenor.Backend.Device.Extensions
{
    public static class DeviceInfoExtension
    {
        /// <summary>
        /// Example output: "addr [Interface, Name]".
        /// </summary>
        public static string DebugString(this DeviceInfo info)
        {
            return $"{info.Address} [{info.Interface}, {info.Name}]";
        }
    }
}
