/*
 * Contract for building an analytics item fluently: a name, a version and a parameter dictionary,
 * as IAnalyticItem defines them, then producing the item with Build. Every With method returns the
 * builder so calls can chain. The overloads take typed, nullable, enumerable, lazily evaluated,
 * empty or null values. The query members let a caller inspect the parameters collected so far
 * before it builds.
 */
using System;
using System.Collections.Generic;
using PeldaRia.Analytics.Model;

namespace PeldaRia.Analytics
{
    /// <summary>
    /// T is covariant (out), so a builder of a derived item type can stand wherever a builder of
    /// its base item type is expected.
    /// </summary>
    public interface IAnalyticItemBuilder<out T> where T : class, IAnalyticItem
    {
        IAnalyticItemBuilder<T> WithParameterValue(string pName, string value);
        IAnalyticItemBuilder<T> WithParameterValue(string pName, double? value);
        IAnalyticItemBuilder<T> WithParameterValue(string pName, int? value);
        IAnalyticItemBuilder<T> WithParameterValue(string pName, bool? value);
        IAnalyticItemBuilder<T> WithParameterValue<TValue>(string pName, IEnumerable<TValue> value);
        IAnalyticItemBuilder<T> WithEmptyParameter(string pName);
        IAnalyticItemBuilder<T> WithNullParameter(string pName);
        IAnalyticItemBuilder<T> WithParameterValue(string pName, Guid? value);
        IAnalyticItemBuilder<T> WithFuncParameter(string pName, Func<object> fnc);
        IAnalyticItemBuilder<T> WithVersion(string version);

        IAnalyticItemBuilder<T> WithEventName(string eventName);
        
        int ParamsCount { get; }
        bool HasParams { get; }
        bool ContainParams(params string[] paramNames);
        bool ContainsAndHasValue(string paramName);

        T Build();
        void Clear();
    }
}
