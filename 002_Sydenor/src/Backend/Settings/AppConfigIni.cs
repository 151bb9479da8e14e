/*
 * Holds built-in configuration text as constants. Release is a verbatim literal of key = value
 * lines for client and service keys, service endpoints, feature flags and numeric limits. The
 * verbatim form keeps the line breaks, so the text starts and ends with one and each setting sits
 * on its own line. ReleasePlatform holds a single installer file name setting. Debug is null,
 * while DebugPlatform is an empty string.
 */
namespace Sydenor.Backend.Settings
{
    internal static class AppConfigIni
    {
        public const string Release = @"
ClientId = YOUR_CLIENT_ID
ClientSecret = YOUR_CLIENT_SECRET
EmailCheckApiKey = YOUR_EMAIL_CHECK_API_KEY
DataDir = data
SydenorApiUrl = https://api.app.example
NetworkCheckUrl = https://api.network-check.example
ApiGatewayUrl = https://gateway.app.example
BffApiUrl = https://ar-app-gateway.app.example
SydenorComUrl = https://app.example
RidersPortalUrl = https://riders.app.example
AccountPortalUrl = https://account.app.example
CdnUrl = https://cdn.app.example
ImagesServiceUrl = https://images.app.example
ImagesServiceSecretKey = YOUR_IMAGES_SERVICE_SECRET_KEY
CheckSubscription = true
SetSourcesTogether = true
GaUrl = https://www.google-analytics.com/mp/collect?measurement_id=YOUR_MEASUREMENT_ID&api_secret=YOUR_API_SECRET
AppControlCompAppHubUrl = https://appcontrol.app.example/ar
NrtcMainHubUrl = https://nrtc.app.example/main
SnowplowEndpoint = collector.app.example
DiagnosticsLevel = 0,
DatadogApiKey = YOUR_DATADOG_API_KEY
MinFlyByTimeInSeconds = 300
";
        public const string ReleasePlatform = @"
UpdaterInstallerFileName = Sydenor_Installer.exe
";
        public const string Debug = null;
        public const string DebugPlatform = "";
    }
}
