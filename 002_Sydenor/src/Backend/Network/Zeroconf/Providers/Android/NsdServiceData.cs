/*
 * Holds one discovered service as deserialized by Newtonsoft.Json, with equality over name, type,
 * domain and TXT records.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace Sydenor.Backend.Network.Zeroconf.Providers.Android
{
    /// <summary>
    /// A service resolved by Android's network service discovery, as its callback proxy hands it
    /// over in JSON.
    /// </summary>
    public class NsdServiceData : INetServiceInfo
    {
        [JsonProperty("serviceName")]
        public string Name { get; set; }

        [JsonProperty("serviceType")]
        public string ServiceType { get; set; }

        /// <summary>
        /// Kept when the JSON has no domain field.
        /// </summary>
        [JsonProperty("domain")]
        public string Domain { get; set; } = "local.";

        [JsonProperty("host")]
        public string Host { get; set; }

        [JsonProperty("port")]
        public int Port { get; set; }

        [JsonProperty("attributes")]
        public Dictionary<string, string> TxtRecord { get; set; } = new();

        /// <summary>
        /// Host and Port are ignored. TXT entries are compared sorted by key, so their order does
        /// not matter, and a null dictionary counts as empty.
        /// </summary>
        public bool Equals(INetServiceInfo other) =>
            other != null && Name == other.Name && ServiceType == other.ServiceType && Domain == other.Domain &&
            (TxtRecord ?? new()).OrderBy(p => p.Key).SequenceEqual((other.TxtRecord ?? new()).OrderBy(p => p.Key));

        public override bool Equals(object obj) => Equals(obj as INetServiceInfo);

        /// <summary>
        /// Leaves out the TXT records that Equals also checks, so equal objects always share a
        /// hash.
        /// </summary>
        public override int GetHashCode() => System.HashCode.Combine(Name, ServiceType, Domain);
    }
}
