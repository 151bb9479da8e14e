using System;
using System.Net;

namespace Sydenor.Backend.Network.Zeroconf
{
	/// <summary>
	/// A resolved network service, as ResolveService returns it: its info, port and IP address,
	/// with equality.
	/// </summary>
	public interface INetService : IEquatable<INetService>
	{
		INetServiceInfo Info { get; }
		int Port { get; }
		IPAddress IpAddress { get; }
	}
}
