namespace Sydenor.Backend.AnalyticsNew.Basic
{
    /// <summary>
    /// Takes a memory snapshot when the OS reports low memory and reports it.
    /// </summary>
    public interface ILowMemoryEventDataCollector
    {
        ILowMemoryEventDataCollector WithCollectedData();
        void Send();
    }
}
