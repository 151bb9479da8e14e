// Stand-in for the LaunchDarkly client SDK's ILdClient surface (the app implements it only as a no-op client).
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using LaunchDarkly.Sdk.Client.Interfaces;

namespace LaunchDarkly.Sdk
{
    /// <summary>
    /// The SDK's LdValue holds a JSON value (null, bool, number, string, array or object) with
    /// factories and accessors, but this stub struct has no fields, so every LdValue here carries
    /// nothing and all are alike.
    /// </summary>
    public readonly struct LdValue
    {
    }

    public readonly struct EvaluationDetail<T>
    {
        public EvaluationDetail(T value, int? variationIndex)
        {
            Value = value;
            VariationIndex = variationIndex;
        }

        public T Value { get; }
        public int? VariationIndex { get; }
    }

    public readonly struct Context
    {
        /// <summary>
        /// The SDK builds a context with Context.New or a builder and gives it a kind; this stub's
        /// public constructor keeps only the key.
        /// </summary>
        public Context(string key)
        {
            Key = key;
        }

        public string Key { get; }
    }
}

namespace LaunchDarkly.Sdk.Client.Interfaces
{
    public class FlagValueChangeEvent : EventArgs
    {
        public string Key { get; set; }
        public LdValue OldValue { get; set; }
        public LdValue NewValue { get; set; }
    }

    public interface IFlagTracker
    {
        event EventHandler<FlagValueChangeEvent> FlagValueChanged;
    }

    public enum DataSourceState
    {
        Initializing,
        Valid,
        Interrupted,
        NetworkUnavailable,
        BackgroundDisabled,
        SetOffline,
        Shutdown
    }

    public struct DataSourceStatus
    {
        public DataSourceState State { get; set; }
        public DateTime StateSince { get; set; }
    }

    public interface IDataSourceStatusProvider
    {
        DataSourceStatus Status { get; }
        event EventHandler<DataSourceStatus> StatusChanged;
        bool WaitFor(DataSourceState desiredState, TimeSpan timeout);
        Task<bool> WaitForAsync(DataSourceState desiredState, TimeSpan timeout);
    }

    public interface ILdClient : IDisposable
    {
        IDataSourceStatusProvider DataSourceStatusProvider { get; }
        IFlagTracker FlagTracker { get; }
        bool Initialized { get; }
        bool Offline { get; }
        bool SetOffline(bool value, TimeSpan maxWaitTime);
        Task SetOfflineAsync(bool value);
        bool BoolVariation(string key, bool defaultValue = false);
        EvaluationDetail<bool> BoolVariationDetail(string key, bool defaultValue = false);
        string StringVariation(string key, string defaultValue);
        EvaluationDetail<string> StringVariationDetail(string key, string defaultValue);
        float FloatVariation(string key, float defaultValue = 0f);
        EvaluationDetail<float> FloatVariationDetail(string key, float defaultValue = 0f);
        double DoubleVariation(string key, double defaultValue = 0d);
        EvaluationDetail<double> DoubleVariationDetail(string key, double defaultValue = 0d);
        int IntVariation(string key, int defaultValue = 0);
        EvaluationDetail<int> IntVariationDetail(string key, int defaultValue = 0);
        LdValue JsonVariation(string key, LdValue defaultValue);
        EvaluationDetail<LdValue> JsonVariationDetail(string key, LdValue defaultValue);
        void Track(string eventName);
        void Track(string eventName, LdValue data);
        void Track(string eventName, LdValue data, double metricValue);
        IDictionary<string, LdValue> AllFlags();
        bool Identify(Context context, TimeSpan maxWaitTime);
        Task<bool> IdentifyAsync(Context context);
        void Flush();
        bool FlushAndWait(TimeSpan timeout);
        Task<bool> FlushAndWaitAsync(TimeSpan timeout);
    }
}
