using System;

namespace Sydenor.Backend.Network.Tcp.Model
{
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
