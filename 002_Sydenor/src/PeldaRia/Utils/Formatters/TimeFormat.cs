/*
 * Sixteen styles, each valued one less than its suffix, so Style1 is 0 and Style16 is 15.
 */
namespace PeldaRia.Utils.Formatters
{
    public enum TimeFormat
    {
        Style1 = 0,
        Style2 = 1,
        Style3 = 2,
        Style4 = 3,
        Style5 = 4,
        Style6 = 5,
        Style7 = 6,
        Style8 = 7,
        Style9 = 8,
        Style10 = 9,
        Style11 = 10,
        Style12 = 11,
        Style13 = 12,
        Style14 = 13,
        Style15 = 14,
        Style16 = 15
    }
}
