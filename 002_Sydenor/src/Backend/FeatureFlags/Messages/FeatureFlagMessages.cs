namespace Sydenor.Backend.FeatureFlags.Messages
{
    /// <summary>
    /// The server says a flag changed; the flag manager fetches its new value.
    /// </summary>
    public class FeatureFlagUpdateReceivedMessage
    {
        public string FlagKey { get; }

        public FeatureFlagUpdateReceivedMessage(string flagKey)
        {
            FlagKey = flagKey;
        }
    }

    /// <summary>
    /// A flag got a new value.
    /// </summary>
    public class FeatureFlagChangedMessage
    {
        public string Flag { get; }
        public object OldValue { get; }
        public object NewValue { get; }
        public bool NewAsBool => NewValue is bool value && value;

        public FeatureFlagChangedMessage(string flag, object oldValue, object newValue)
        {
            Flag = flag;
            OldValue = oldValue;
            NewValue = newValue;
        }
    }

    public class FeatureFlagManagerInitializedMessage
    {
    }
}
