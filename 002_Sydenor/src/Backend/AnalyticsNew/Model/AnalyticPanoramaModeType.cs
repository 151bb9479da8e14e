/*
 * Names the two panorama modes that analytics tells apart: training and spectator.
 */
namespace Sydenor.Backend.AnalyticsNew.Model
{
    public enum AnalyticPanoramaModeType
    {
        Training,
        Spectator,
    }
}
