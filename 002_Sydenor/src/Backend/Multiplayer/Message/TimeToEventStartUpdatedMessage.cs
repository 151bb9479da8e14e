using System;

namespace Sydenor.Backend.Multiplayer.Message
{
    /// <summary>
    /// The server's countdown to the event start (ms) and how far (s) the local one is off.
    /// </summary>
    public class TimeToEventStartUpdatedMessage
    {
        public int MillisecondsToStart { get; set; }
        public double CorrectionToStartSeconds { get; set; }
        public DateTime ServerMillisecondsToStartUpdateTimestamp { get; set; }
    }
}
