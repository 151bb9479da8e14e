/*
 * Message carrying the server time offset measured by a successful synchronization.
 */
using System;

namespace Sydenor.Backend.Event.ServerTimeSynchronization {
    public class ServerTimeSynchronizedMessage {
        public TimeSpan Offset { get; }

        public ServerTimeSynchronizedMessage(TimeSpan offset) {
            Offset = offset;
        }
    }
}
