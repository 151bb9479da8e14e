/*
 * TCP client statuses; Disconnected is zero and the default, and Discovered is last.
 */
namespace Sydenor.Backend.Network.Tcp.Model
{
	public enum TcpClientConnectionStatusType
	{
		Disconnected,
		Connecting,
		Connected,
		Disconnecting,
		Available,
		Unavailable,
		Discovered
	}
}
