/*
 * Preparation outcomes with explicit values; Success is 0.
 */
namespace Sydenor.UI.Training
{
    public enum TrainingPreparedResult
    {
        Success = 0,
        Cancel = 1,
        VideoTimeout = 2,
        ARTimeout = 3,
        MapTimeout = 4,
        MapError = 5
    }
}
