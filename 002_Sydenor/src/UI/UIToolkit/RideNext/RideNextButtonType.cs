/*
 * Explicit values: Again is 0, Recommended 1, Normal 2.
 */
namespace Sydenor.UI.UIToolkit.RideNext
{
    public enum RideNextButtonType
    {
        Again = 0,
        Recommended = 1, 
        Normal = 2
    }
}
