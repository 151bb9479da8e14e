/*
 * Renders power parameters as a log line: full runtime type name, then the power value.
 */
namespace Sydenor.Backend.Device.Ble.Ftms
{
    public static class PowerParamsExtension
    {
        public static string ToLogString(this PowerParams param)
        {
            return $"{param.GetType()} [power: {param.Power}]";
        }
    }
}
