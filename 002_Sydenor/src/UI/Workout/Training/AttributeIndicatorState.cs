/*
 * Explicit values: TooLow is 0, TooHigh 1, JustFine 2.
 */
namespace Sydenor.UI.Workout.Training
{
    public enum AttributeIndicatorState 
    {
        TooLow = 0,
        TooHigh = 1,
        JustFine = 2
    }
}
