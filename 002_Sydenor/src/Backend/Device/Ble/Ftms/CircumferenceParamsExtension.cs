/*
 * Renders circumference parameters as a log line: full runtime type name, then the circumference
 * value in brackets.
 */
namespace Sydenor.Backend.Device.Ble.Ftms
{
    public static class CircumferenceParamsExtension
    {
        public static string ToLogString(this CircumferenceParams param)
        {
            return $"{param.GetType()} [circumference: {param.Circumference}]";
        }
    }
}
