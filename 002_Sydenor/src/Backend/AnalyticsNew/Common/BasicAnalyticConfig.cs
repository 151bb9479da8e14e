/*
 * Supplies analytics settings that are read once in the constructor and exposed as read-only
 * properties for the analytics library. The values come from the platform's device id, the app
 * config and built-in constants.
 */
using System;
using JetBrains.Annotations;
using PeldaRia.Analytics;
using PeldaRia.UI.Util;
using Sydenor.Backend.PlatformSpecific;
using Sydenor.Backend.Settings;

namespace Sydenor.Backend.AnalyticsNew.Common
{
    [UsedImplicitly]
    public class BasicAnalyticConfig : IAnalyticConfig
    {
        private const string AnalyticAppName = "SYDENOR-AR";
        private const string AnalyticAppCode = "ROUVYAPP";
        private const string AnalyticNamespace = "sydenor-app-ar-main";
        private const string AnalyticsAppId = "app";

        public BasicAnalyticConfig(PlatformMethods platformMethods)
        {
            ClientId = platformMethods.DeviceId();
            // The app name is combined with the current runtime platform, so each platform reports
            // its own app name value.
            AppNameType = Platform.RuntimePlatform.ToAppAnalyticValue(AnalyticAppName);
            AppVersion = AppConfig.Version;
            // Built as a Uri here, so an absent or malformed configured URL makes construction
            // throw.
            AnalyticServiceUrl = new Uri(AppConfig.GaUrl);
            ForceNiceJson = AppConfig.StorageNiceJson;

            SnowplowEndpoint = AppConfig.SnowplowEndpoint;
            EventNamespace = AnalyticNamespace;
            AppCode = AnalyticAppCode;
        }

        public Uri AnalyticServiceUrl { get; }
        public string SnowplowEndpoint { get; }
        public string EventNamespace { get; }
        public string ClientId { get; }
        public string AppNameType { get; }
        public string AppCode { get; }
        public string AppVersion { get; }
        public bool ForceNiceJson { get; }
        public string AppId => AnalyticsAppId;
    }
}
