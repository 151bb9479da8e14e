/*
 * Pools AnalyticEvent objects by name, reports Size, and checks membership by name and hash id.
 */
using PeldaRia.Analytics.Model;

namespace PeldaRia.Analytics
{
    public interface IAnalyticEventPool
    {
        AnalyticEvent Get(string name);
        void Return(AnalyticEvent analyticEvent);
        bool Contains(string eventName, int eventHashId);
        int Size { get; }
    }
}
