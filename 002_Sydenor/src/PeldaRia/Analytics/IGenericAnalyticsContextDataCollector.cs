/*
 * Typed context wrapper with a ContextName. Init hands it the underlying collector, which it then
 * exposes as DataCollector.
 */
namespace PeldaRia.Analytics
{
    public interface IGenericAnalyticsContextDataCollector
    {
        string ContextName { get; }
        
        void Init(IAnalyticContextDataCollector contextDataCollector);
        
        IAnalyticContextDataCollector DataCollector { get; }
        
        void Register();
    }
}
