/*
 * Metric or English units; the explicit values keep stored numbers stable.
 */
namespace PeldaRia.Utils.Units
{
    public enum UnitSystem
    {
        Metric = 0,
        English = 1
    }
}
