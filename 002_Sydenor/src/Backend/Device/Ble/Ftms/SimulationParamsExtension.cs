/*
 * Logs slope parameters with short labels: ws is wind speed, s is slope, crr the rolling
 * resistance coefficient and wrc the wind resistance coefficient.
 */
namespace Sydenor.Backend.Device.Ble.Ftms
{
    public static class SimulationParamsExtension
    {
        public static string ToLogString(this SlopeParams param)
        {
            return $"{param.GetType()} [ws: {param.WindSpeed}, s: {param.Slope}, " +
                   $"crr: {param.RollingResistanceCoefficient}, wrc: {param.WindResistanceCoefficient}]";
        }
    }
}
