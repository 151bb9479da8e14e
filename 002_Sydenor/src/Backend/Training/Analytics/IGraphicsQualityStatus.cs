/*
 * Reports auto-quality analysis: whether data exists, how many changes occurred, and the duration
 * spent in each state.
 */
using System.Text.Json.Serialization;
using Sydenor.PeldaRia.ThirdParty.SystemTextJson;

namespace Sydenor.Backend.Training.Analytics
{
    public interface IGraphicsQualityStatus
    {
        bool HasAutoQualityAnalyzedData();
        int AutoQualityChangeCount { get; }
        double[] AutoQualityDurations { get; }
    }
}
