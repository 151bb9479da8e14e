/*
 * Read-only analytics settings: the service Uri, the Snowplow endpoint and namespace, app identity
 * and version strings, and a ForceNiceJson switch.
 */
using System;

namespace PeldaRia.Analytics
{
    public interface IAnalyticConfig
    {
        Uri AnalyticServiceUrl { get; }

        string SnowplowEndpoint { get; }
        string EventNamespace { get; }
        string ClientId { get; }
        string AppNameType { get; }
        string AppCode { get; }
        string AppVersion { get; }

        bool ForceNiceJson { get; }

        string AppId { get; }
    }
}
