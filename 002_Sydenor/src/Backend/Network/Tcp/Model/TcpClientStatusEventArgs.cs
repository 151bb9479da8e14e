using System;

namespace Sydenor.Backend.Network.Tcp.Model
{
	/// <summary>
	/// One status transition of a TCP client: the status it left and the one it is in now.
	/// </summary>
	public class TcpClientStatusChange
	{
		public TcpClientConnectionStatusType OldStatus { get; }
		public TcpClientConnectionStatusType Status { get; }

		public TcpClientStatusChange(TcpClientConnectionStatusType oldStatus, TcpClientConnectionStatusType status)
		{
			OldStatus = oldStatus;
			Status = status;
		}
	}

	public class TcpClientStatusEventArgs : EventArgs
	{
		public TcpClientStatusChange StatusChange { get; }

		public TcpClientStatusEventArgs(TcpClientStatusChange statusChange)
		{
			StatusChange = statusChange;
		}
	}
}
