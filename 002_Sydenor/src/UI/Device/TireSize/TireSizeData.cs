/*
 * Serializable counterpart of TireSize with public fields. From copies both values across and maps
 * null to null.
 */
using Newtonsoft.Json;

namespace Sydenor.Backend.Device.Tire
{
    public class TireSizeData
    {
        public string Name;
        public int Circumference;

        public static TireSizeData From(TireSize tireSize)
        {
            return tireSize == null ? null : new TireSizeData { Name = tireSize.Name, Circumference = tireSize.Circumference };
        }
    }
}
