/*
 * Fixed or floating decimal places; Fixed is value 0.
 */
namespace PeldaRia.Utils.Formatters
{
    public enum DecimalPlacesFormat
    {
        Fixed,
        Floating
    }
}
