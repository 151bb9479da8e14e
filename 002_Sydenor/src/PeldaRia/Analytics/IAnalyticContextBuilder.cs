/*
 * Adds DateTime values and an event name to context building. The inherited With methods return
 * only the base builder, so call these two first when chaining.
 */
using System;
using PeldaRia.Analytics.Model;

namespace PeldaRia.Analytics
{
    public interface IAnalyticContextBuilder : IAnalyticItemBuilder<AnalyticContext>
    {
        IAnalyticContextBuilder WithParameterValue(string paramName, DateTime dt);
        IAnalyticContextBuilder WithApplyFor(string eventName);
    }

    public interface IAnalyticContextDataCollector : IAnalyticContextBuilder
    {
        void Register();
    }
}
