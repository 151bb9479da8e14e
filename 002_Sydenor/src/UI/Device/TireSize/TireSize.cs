/*
 * Immutable tire size with a display name and a circumference. From converts the serializable
 * TireSizeData form and turns null into null.
 */
namespace Sydenor.Backend.Device.Tire
{
    public class TireSize
    {
        public string Name { get; }
        public int Circumference { get; }

        public TireSize(string name, int circumference)
        {
            Name = name;
            Circumference = circumference;
        }

        public static TireSize From(TireSizeData data)
        {
            return data == null ? null : new TireSize(data.Name, data.Circumference);
        }
    }
}
