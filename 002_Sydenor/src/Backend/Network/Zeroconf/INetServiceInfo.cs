/*
 * Describes a discovered service: its name, service type, domain and TXT record entries as a
 * string dictionary, with equality.
 */
using System;
using System.Collections.Generic;

namespace Sydenor.Backend.Network.Zeroconf
{
    public interface INetServiceInfo : IEquatable<INetServiceInfo>
    {
        string Name { get; }

        string ServiceType { get; }

        string Domain { get; }

        Dictionary<string, string> TxtRecord { get; }
    }
}
