using System;

namespace Sydenor.Backend.Network.Tcp.Model
{
	/// <summary>
	/// A read or write found the connection gone; the client has already disconnected.
	/// </summary>
	public class TcpClientLostConnectionException : Exception
	{
		public TcpClientLostConnectionException(string message, Exception innerException) : base(message, innerException)
		{
		}
	}
}
