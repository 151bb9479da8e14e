/*
 * A training exposes its analytics data, its analytic type and its moving time in seconds-like
 * double units.
 */
using Sydenor.Backend.Training.Analytics;

namespace Sydenor.Backend.Training.Analytics
{
    public interface IAnalyticTraining
    {
        MainTrainingActivityAnalyticsData GetAnalyticsData();
        
        AnalyticTrainingType AnalyticTrainingType { get; }

        double MovingTime { get; }
    }
}
