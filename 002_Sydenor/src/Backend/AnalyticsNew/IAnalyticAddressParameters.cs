/*
 * Exposes the single analytics path string that each implementer supplies.
 */
namespace Sydenor.Backend.AnalyticsNew
{
    public interface IAnalyticAddressParameters
    {
        string AnalyticPath { get; }
    }
}
