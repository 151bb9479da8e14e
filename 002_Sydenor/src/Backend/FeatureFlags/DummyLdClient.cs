/*
 * A no-op implementation of the LaunchDarkly client interface. Every flag query returns a fixed
 * false, zero, null or default value without reading the key or the caller's default, and tracking
 * and flush calls do nothing. The client reports itself initialized from the start. The only state
 * it keeps is Offline, which both SetOffline methods write. DummyFlagTracker and
 * DummyDataSourceStatusProvider fill the two interface properties with objects that never raise
 * events and whose waits succeed at once.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using LaunchDarkly.Sdk;
using LaunchDarkly.Sdk.Client.Interfaces;
using NLog;
using PeldaRia.Logging;

namespace Sydenor.Backend.FeatureFlags
{
    public class DummyLdClient : ILdClient
    {
        private static readonly ILogger Log = SydenorLogger.GetLogger();
        
        /// <summary>
        /// Both objects are created once per client and never replaced, so any subscriber to their
        /// events stays attached to objects that stay silent.
        /// </summary>
        public IDataSourceStatusProvider DataSourceStatusProvider { get; } = new DummyDataSourceStatusProvider();
        public IFlagTracker FlagTracker { get; } = new DummyFlagTracker();
        public void Dispose()
        {
            Log.Info("Disposing DummyLdClient");
        }
        
        /// <summary>
        /// Returns the value just stored, not a success result; maxWaitTime is ignored and nothing
        /// waits.
        /// </summary>
        public bool SetOffline(bool value, TimeSpan maxWaitTime)
        {
            return Offline = value;
        }

        public Task SetOfflineAsync(bool value)
        {
            Offline = value;
            // Task.FromResult gives an already completed task, so awaiting it returns at once.
            return Task.FromResult(value);
        }

        /// <summary>
        /// Returns false even when defaultValue is true, so a caller passing true as its fallback
        /// still gets false.
        /// </summary>
        public bool BoolVariation(string key, bool defaultValue = false)
        {
            return false;
        }

        public EvaluationDetail<bool> BoolVariationDetail(string key, bool defaultValue = false)
        {
            // Every Detail method returns default(EvaluationDetail<T>) rather than building a
            // detail from the key.
            return default;
        }

        public string StringVariation(string key, string defaultValue)
        {
            // Returns null rather than defaultValue, so callers receive a null string for every
            // key.
            return null;
        }

        public EvaluationDetail<string> StringVariationDetail(string key, string defaultValue)
        {
            return default;
        }

        public float FloatVariation(string key, float defaultValue = 0f)
        {
            return 0f;
        }

        public EvaluationDetail<float> FloatVariationDetail(string key, float defaultValue = 0f)
        {
            return default;
        }

        public double DoubleVariation(string key, double defaultValue = 0d)
        {
            return 0d;
        }

        public EvaluationDetail<double> DoubleVariationDetail(string key, double defaultValue = 0d)
        {
            return default;
        }

        public int IntVariation(string key, int defaultValue = 0)
        {
            return 0;
        }

        public EvaluationDetail<int> IntVariationDetail(string key, int defaultValue = 0)
        {
            return default;
        }

        public LdValue JsonVariation(string key, LdValue defaultValue)
        {
            return default;
        }

        public EvaluationDetail<LdValue> JsonVariationDetail(string key, LdValue defaultValue)
        {
            return default;
        }

        public void Track(string eventName)
        {
        }

        public void Track(string eventName, LdValue data)
        {
        }

        public void Track(string eventName, LdValue data, double metricValue)
        {
        }


        /// <summary>
        /// A new empty dictionary on each call, so a caller that changes it does not affect later
        /// calls.
        /// </summary>
        public IDictionary<string, LdValue> AllFlags()
        {
            return new Dictionary<string, LdValue>();
        }

        /// <summary>
        /// Reported as initialized from construction, so code that checks initialization proceeds
        /// at once.
        /// </summary>
        public bool Initialized => true;
        public bool Offline { get; private set; }

        public bool Identify(Context context, TimeSpan maxWaitTime)
        {
            // Always reports false, and the context is not stored; IdentifyAsync below behaves the
            // same way.
            return false;
        }

        public Task<bool> IdentifyAsync(Context context)
        {
            return Task.FromResult(false);
        }

        public void Flush()
        {
        }

        /// <summary>
        /// Nothing is ever queued, so flushing reports success at once.
        /// </summary>
        public bool FlushAndWait(TimeSpan timeout)
        {
            return true;
        }

        public Task<bool> FlushAndWaitAsync(TimeSpan timeout)
        {
            return Task.FromResult(true);
        }
    }

    public class DummyFlagTracker : IFlagTracker
    {
#pragma warning disable CS0067 // The event is never used
        /// <summary>
        /// Nothing in this class raises the event, so subscribers are never called.
        /// </summary>
        public event EventHandler<FlagValueChangeEvent> FlagValueChanged;
#pragma warning restore CS0067 // The event is never used
    }

    public class DummyDataSourceStatusProvider : IDataSourceStatusProvider
    {
        public bool WaitFor(DataSourceState desiredState, TimeSpan timeout)
        {
            // Reports the desired state as reached at once, whatever state or timeout is passed.
            return true;
        }

        public Task<bool> WaitForAsync(DataSourceState desiredState, TimeSpan timeout)
        {
            return Task.FromResult(true);
        }

        /// <summary>
        /// Never assigned, so Status stays default(DataSourceStatus).
        /// </summary>
        public DataSourceStatus Status { get; }
#pragma warning disable CS0067 // The event is never used
        public event EventHandler<DataSourceStatus> StatusChanged;
#pragma warning restore CS0067 // The event is never used
    }
}
