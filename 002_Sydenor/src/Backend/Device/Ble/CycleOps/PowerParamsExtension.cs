/*
 * Formats power parameters for log output as their full runtime type name followed by the power
 * value.
 */
namespace Sydenor.Backend.Device.Ble.CycleOps
{
    public static class PowerParamsExtension
    {
        public static string ToLogString(this PowerParams param)
        {
            return $"{param.GetType()} [power: {param.Power}]";
        }
    }
}
