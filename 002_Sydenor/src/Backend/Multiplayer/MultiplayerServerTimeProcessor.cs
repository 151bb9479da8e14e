/*
 * Measures how far the local server-time estimate is from the multiplayer server's countdown to
 * the event start. Each result is published on the messenger, and the latest one is kept in
 * ServerTimeCorrection. Updates are skipped while a linked event is running; with no linked event,
 * every update is processed.
 */
using Caliburn.Micro;
using Sydenor.Backend.Multiplayer.Message;
using Sydenor.Backend.Utils.DateTimeHelper;

namespace Sydenor.Backend.Multiplayer
{
    public class MultiplayerServerTimeProcessor : IMultiplayerServerTimeProcessor
    {
        private readonly IEventAggregator messenger;
        private readonly IServerDateTimeProvider serverDateTimeProvider;
        private readonly System.DateTime eventStartUtc;
        private readonly IMultiplayerEvent multiplayerEvent;

        public MultiplayerServerTimeProcessor(IEventAggregator messenger, IServerDateTimeProvider serverDateTimeProvider, System.DateTime eventStartUtc, IMultiplayerEvent multiplayerEvent = null)
        {
            this.messenger = messenger;
            this.serverDateTimeProvider = serverDateTimeProvider;
            this.eventStartUtc = eventStartUtc;
            this.multiplayerEvent = multiplayerEvent;
        }

        public void UpdateServerTimeToStart(int time)
        {
            var currentTime = serverDateTimeProvider.ServerTimeUtc;
            if (multiplayerEvent?.IsRunning != true)
            {
                // Example: with the event at 12:00:10 and a server time estimate of 12:00:00, the
                // local countdown is 10000 ms. If the server reports 9500, the correction is (9500
                // - 10000) / 1000 = -0.5 seconds.
                var millisecondsToStart = (eventStartUtc - currentTime).TotalMilliseconds;
                var correction = (time - millisecondsToStart) / 1000;
                OnServerTimeUpdated(time, correction, currentTime);
            }
        }

        private void OnServerTimeUpdated(int time, double correction, System.DateTime serverMillisecondsToStartUpdateTimestamp)
        {
            ServerTimeCorrection = correction;
            messenger.PublishOnBackgroundThread(new TimeToEventStartUpdatedMessage
            {
                MillisecondsToStart = time,
                CorrectionToStartSeconds = correction,
                ServerMillisecondsToStartUpdateTimestamp = serverMillisecondsToStartUpdateTimestamp
            });
        }

        /// <summary>
        /// Zero until the first processed update.
        /// </summary>
        public double ServerTimeCorrection { get; private set; }
    }
}
