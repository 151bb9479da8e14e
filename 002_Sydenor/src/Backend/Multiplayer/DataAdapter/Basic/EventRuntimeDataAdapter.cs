using System;
using MPCommon.Messages;
using Sydenor.Backend.Multiplayer.Metrics;
using Sydenor.Backend.Training.Riders;
using Sydenor.Backend.Utils.DateTimeHelper;

namespace Sydenor.Backend.Multiplayer.DataAdapter.Basic
{
    /// <summary>
    /// Runtime data of an event: riders are placed by the time since the event start on the server
    /// clock, less the correction the server's countdown gave.
    /// </summary>
    public class EventRuntimeDataAdapter : BasicRuntimeDataAdapter
    {
        private readonly IServerDateTimeProvider dateTimeProvider;
        private readonly IMultiplayerServerTimeProcessor serverTimeProcessor;
        private readonly DateTime eventStartUtc;

        public EventRuntimeDataAdapter(IServerDateTimeProvider dateTimeProvider, IMultiplayerServerTimeProcessor serverTimeProcessor,
            DateTime eventStartUtc, IRuntimeDataMetrics metrics) : base(metrics)
        {
            this.dateTimeProvider = dateTimeProvider;
            this.serverTimeProcessor = serverTimeProcessor;
            this.eventStartUtc = eventStartUtc;
        }

        protected override void Apply(NetRider rider, RiderRuntimeData data)
            => rider.UpdateWithNetworkEventData(data, dateTimeProvider.GetServerTimeSince(eventStartUtc) - serverTimeProcessor.ServerTimeCorrection);
    }
}
