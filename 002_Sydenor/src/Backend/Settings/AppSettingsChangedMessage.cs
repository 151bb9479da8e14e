/*
 * Carries the settings object that AppSettingsManager has just saved to subscribers of the event
 * aggregator.
 */
namespace Sydenor.Backend.Settings
{
    public class AppSettingsChangedMessage
    {
        public AppSettingsData Data { get; private set; }

        public AppSettingsChangedMessage(AppSettingsData data)
        {
            Data = data;
        }
    }
}
