using System;

namespace Sydenor.Backend.Event.ServerTimeSynchronization
{
    /// <summary>The server time could not be synchronized, so timed starts cannot be trusted.</summary>
    public class ServerTimeSynchronizationException : Exception
    {
        public ServerTimeSynchronizationException(string message) : base(message)
        {
        }
    }
}
