/*
 * Builds a race ride session. The client data manager is made for the race's event room, using
 * server time, the training and its splits, and is then passed with the logger to the ride base
 * controller.
 */
using Caliburn.Micro;
using MPCommon.Loggers;
using Sydenor.Backend.Logging.Metrics;
using Sydenor.Backend.Multiplayer.Model;
using Sydenor.Backend.Route.Detail;
using Sydenor.Backend.Training;
using Sydenor.Backend.Utils.DateTimeHelper;

namespace Sydenor.Backend.Network
{
    /// <summary>
    /// Riding an online race: split results are exchanged with the room.
    /// </summary>
    public class NetworkControllerRaceRide : NetworkControllerRide
    {
        /// <summary>
        /// The server time provider is taken from IoC at construction, while the optional metric
        /// manager may stay null.
        /// </summary>
        public NetworkControllerRaceRide(RaceTraining training, RouteSplitData[] splits, NetworkControllerSetting settings, IEventAggregator messenger, IMpLogger mpLogger, IMetricManager metricManager = null)
            : base(EventBuilder(MultiplayerClientType.RaceRide, training.OnlineRace, IoC.Get<IServerDateTimeProvider>(), settings, messenger, metricManager)
                .WithEvent(training).WithSplits(splits).Build(), settings, mpLogger)
        {
        }
    }
}
