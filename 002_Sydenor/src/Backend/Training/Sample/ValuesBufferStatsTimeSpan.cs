namespace Sydenor.Backend.Training.Sample
{
    /// <summary>The moving-average windows of ActivityValuesBuffer, each value its length in seconds (samples).</summary>
    public enum ValuesBufferStatsTimeSpan
    {
        TimeSpan3Seconds = 3,
        TimeSpan5Seconds = 5,
        TimeSpan10Seconds = 10
    }
}
