using Caliburn.Micro;
using MPCommon.Loggers;
using MPCommon.Messages;
using Sydenor.Backend.Logging.Metrics;
using Sydenor.Backend.Multiplayer;
using Sydenor.Backend.Multiplayer.Model;
using Sydenor.Backend.Training;

namespace Sydenor.Backend.Network
{
    /// <summary>
    /// A session in which the main rider rides and sends its own data; the race and group ride
    /// controllers derive from it.
    /// </summary>
    public class NetworkControllerRide : NetworkControllerWatch
    {
        public NetworkControllerRide(RouteTraining training, NetworkControllerSetting settings, IEventAggregator messenger, IMpLogger mpLogger, IMetricManager metricManager = null)
            : this(RideBuilder(MultiplayerClientType.Ride, settings, messenger, metricManager).WithTraining(training).Build(), settings, mpLogger)
        {
        }

        protected NetworkControllerRide(IMultiplayerClientDataManager multiplayerClientDataManager, NetworkControllerSetting settings, IMpLogger mpLogger)
            : base(multiplayerClientDataManager, settings, mpLogger)
        {
        }

        /// <summary>
        /// Sends the main rider's info again, e.g. after its reality level changed.
        /// </summary>
        public void SendRidersInfo()
        {
            var msg = new RiderInfoMessage();
            MultiplayerClientDataManager.FillRiderInfo(msg);
            Send(msg);
        }
    }
}
