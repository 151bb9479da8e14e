/*
 * Hands out AnalyticContext instances by name and takes them back.
 */
using PeldaRia.Analytics.Model;

namespace PeldaRia.Analytics
{
    public interface IAnalyticContextPool
    {
        AnalyticContext Get(string name);
        void Return(AnalyticContext analyticContext);
    }
}
