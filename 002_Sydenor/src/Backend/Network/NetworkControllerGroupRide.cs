using System;
using Caliburn.Micro;
using MPCommon.Loggers;
using Sydenor.Backend.Logging.Metrics;
using Sydenor.Backend.Multiplayer.Model;
using Sydenor.Backend.Training;
using Sydenor.Backend.Utils.DateTimeHelper;

namespace Sydenor.Backend.Network
{
    /// <summary>
    /// Riding an online group ride.
    /// </summary>
    public class NetworkControllerGroupRide : NetworkControllerRide
    {
        public NetworkControllerGroupRide(GroupRideTraining training, IServerDateTimeProvider serverTimeSync, NetworkControllerSetting settings, IEventAggregator messenger, IMpLogger mpLogger, IMetricManager metricManager = null)
            : base(EventBuilder(MultiplayerClientType.GroupRide, training.GroupRide, serverTimeSync, settings, messenger, metricManager)
                .WithEvent(training).Build(), settings, mpLogger)
        {
        }

        /// <summary>
        /// Time since the finish packet was sent, on the Clock.Now scale.
        /// </summary>
        public TimeSpan TimeSinceFinishPacketSend(TimeSpan now) => now - MultiplayerClientDataManager.FinishPacketTimeStamp;
    }
}
