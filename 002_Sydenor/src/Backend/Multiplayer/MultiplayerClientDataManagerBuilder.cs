/*
 * Assembles a multiplayer client data manager: chained With calls collect the parts, and Build
 * picks a recipe from the client type given to the constructor. Build first runs the checks that
 * every type shares (room id, settings, update period, messenger). The per-type method then checks
 * its own extra inputs and wires rider info, runtime data, main-rider, splits and kudos adapters
 * together with a metrics manager, the request counter and a server time processor. Event-based
 * types (race, group ride and their watch variants) share one real server time processor between
 * the runtime data adapter and the manager, while the plain ride types get a dummy processor. Only
 * the fields a given type uses need to be set, and the With calls may come in any order before
 * Build.
 */
using System;
using Caliburn.Micro;
using MPCommon.Messages;
using Sydenor.Backend.DeviceSet;
using Sydenor.Backend.Logging.Metrics;
using Sydenor.Backend.Multiplayer.DataAdapter.Basic;
using Sydenor.Backend.Multiplayer.Metrics;
using Sydenor.Backend.Multiplayer.Message;
using Sydenor.Backend.Multiplayer.Metrics.Dummy;
using Sydenor.Backend.Multiplayer.Model;
using Sydenor.Backend.Network;
using Sydenor.Backend.Route.Detail;
using Sydenor.Backend.Utils.DateTimeHelper;
using PeldaRia.Utils.Clocks;

namespace Sydenor.Backend.Multiplayer
{
    public class MultiplayerClientDataManagerBuilder
    {
        private MultiplayerClientType clientType;
        private RoomId roomId;
        private NetworkControllerSetting settings;
        private NetworkRuntimeDataUpdatePeriod networkRuntimeDataUpdatePeriod;
        /// <summary>
        /// Defaults to a counter on the global clock; WithRiderInfoRequestCounter replaces it.
        /// </summary>
        private IRiderInfoRequestCounter riderInfoRequestCounter = new RiderInfoRequestCounter(Clock.ClockInstance);
        /// <summary>
        /// Never validated; if not set it keeps the enum's default value and is passed on as is.
        /// </summary>
        private ConnectionLimitationStatus connectionLimitationStatus;
        /// <summary>
        /// Stored widened to IMultiplayerRider so one field serves every rider type; see the casts
        /// in WithTraining and WithEvent.
        /// </summary>
        private IMultiplayerTraining<IMultiplayerRider> training;
        private IMultiplayerEvent<IMultiplayerRider> eventTraining;
        private IEventAggregator messenger;
        /// <summary>
        /// Optional: when null, CreateMetricsManager falls back to the dummy metrics manager.
        /// </summary>
        private IMetricManager metricManager;
        private IServerDateTimeProvider dateTimeProvider;
        /// <summary>
        /// Required only by RaceRide and RaceWatch, which hand it to BasicSplitsDataAdapter.
        /// </summary>
        private RouteSplitData[] splitsDefinition;
        /// <summary>
        /// Nullable so the event builders can tell an unset start from a set one; they throw when
        /// it has no value.
        /// </summary>
        private DateTime? eventStartUtc;
        /// <summary>
        /// Required only by the watch types RideWatch and GroupRideWatch.
        /// </summary>
        private string clientFirebaseUid;

        /// <summary>
        /// The client type is fixed here, and Build uses it to decide which inputs are required.
        /// </summary>
        public MultiplayerClientDataManagerBuilder(MultiplayerClientType clientTypeValue)
        {
            clientType = clientTypeValue;
        }

        public MultiplayerClientDataManagerBuilder WithRoomId(RoomId roomIdValue)
        {
            roomId = roomIdValue;
            return this;
        }

        public MultiplayerClientDataManagerBuilder WithSettings(NetworkControllerSetting settingsValue)
        {
            settings = settingsValue;
            return this;
        }

        public MultiplayerClientDataManagerBuilder WithUpdatePeriod(NetworkRuntimeDataUpdatePeriod periodValue)
        {
            networkRuntimeDataUpdatePeriod = periodValue;
            return this;
        }

        public MultiplayerClientDataManagerBuilder WithMetricManager(IMetricManager metricManagerValue)
        {
            metricManager = metricManagerValue;
            return this;
        }

        public MultiplayerClientDataManagerBuilder WithMessenger(IEventAggregator messengerValue)
        {
            messenger = messengerValue;
            return this;
        }
        
        public MultiplayerClientDataManagerBuilder WithRiderInfoRequestCounter(IRiderInfoRequestCounter riderInfoRequestCounterValue)
        {
            riderInfoRequestCounter = riderInfoRequestCounterValue;
            return this;
        }

        public MultiplayerClientDataManagerBuilder WithConnectionLimitationStatus(ConnectionLimitationStatus connectionLimitationStatusValue)
        {
            connectionLimitationStatus = connectionLimitationStatusValue;
            return this;
        }

        public MultiplayerClientDataManagerBuilder WithTraining<TMainRider>(IMultiplayerTraining<TMainRider> trainingValue)
            where TMainRider : IMultiplayerRider
        {
            // The cast through object compiles for any TMainRider, but it succeeds at run time
            // only when the value really is an IMultiplayerTraining<IMultiplayerRider>. Otherwise
            // InvalidCastException is thrown here, in the With call, not later in Build.
            training = (IMultiplayerTraining<IMultiplayerRider>)(object)trainingValue;
            return this;
        }

        public MultiplayerClientDataManagerBuilder WithClientFirebaseUid(string clientFirebaseUidValue)
        {
            clientFirebaseUid = clientFirebaseUidValue;
            return this;
        }

        public MultiplayerClientDataManagerBuilder WithDateTimeProvider(IServerDateTimeProvider dateTimeProviderValue)
        {
            dateTimeProvider = dateTimeProviderValue;
            return this;
        }

        public MultiplayerClientDataManagerBuilder WithSplits(RouteSplitData[] splitsDefinitionValue)
        {
            splitsDefinition = splitsDefinitionValue;
            return this;
        }

        public MultiplayerClientDataManagerBuilder WithEventStartUtc(DateTime eventStartUtcValue)
        {
            eventStartUtc = eventStartUtcValue;
            return this;
        }

        public MultiplayerClientDataManagerBuilder WithEvent<TMainRider>(IMultiplayerEvent<TMainRider> eventTrainingValue)
            where TMainRider : IMultiplayerRider
        {
            // Same widening cast as in WithTraining, with the same run-time requirement.
            eventTraining = (IMultiplayerEvent<IMultiplayerRider>)(object)eventTrainingValue;
            return this;
        }

        /// <summary>
        /// Checks only the inputs every client type needs. Per-type inputs are checked in the Build
        /// methods, so a missing field shows up as an exception from Build and not from the With
        /// call.
        /// </summary>
        private void BasicValidate()
        {
            // A room id left at its default value counts as unset, so a default id that was
            // assigned on purpose is rejected too.
            if (roomId.Equals(default(RoomId)))
            {
                throw new ArgumentException("Room id is not valid", nameof(roomId));
            }

            if (settings == null) throw new ArgumentNullException(nameof(settings));
            if (networkRuntimeDataUpdatePeriod == null) throw new ArgumentNullException(nameof(networkRuntimeDataUpdatePeriod));
            if (messenger == null) throw new ArgumentNullException(nameof(messenger));
        }

        /// <summary>
        /// Can be called more than once. Each call builds a new manager with new adapters, a new
        /// metrics manager and a new time processor, but all of them share the same request counter
        /// instance.
        /// </summary>
        public IMultiplayerClientDataManager Build()
        {
            BasicValidate();
            // An enum value outside the seven handled cases throws ArgumentOutOfRangeException.
            var manager = clientType switch
            {
                MultiplayerClientType.RideWatch => BuildRideWatch(),
                MultiplayerClientType.Ride => BuildRide(),
                MultiplayerClientType.RaceWatch => BuildRaceWatch(),
                MultiplayerClientType.RaceRide => BuildRaceRide(),
                MultiplayerClientType.GroupRide => BuildGroupRide(),
                MultiplayerClientType.GroupRideWatch => BuildGroupRideWatch(),
                MultiplayerClientType.WorkoutRide => BuildWorkoutRide(),
                _ => throw new ArgumentOutOfRangeException(nameof(clientType), "Multiplayer data client cannot be built, unsupported client type")
            };
            // Screens and controllers learn of bans through the messenger.
            manager.UserBanned += (firebaseUid, userName, isMainRider) =>
                messenger.PublishOnBackgroundThread(new UserBannedMessage(firebaseUid, userName, isMainRider));
            return manager;
        }

        /// <summary>
        /// Watch-only view of a group ride event. It needs the server time provider, the event
        /// start and the watching client's uid; no training is required, and splits and kudos use
        /// dummy adapters.
        /// </summary>
        private IMultiplayerClientDataManager BuildGroupRideWatch()
        {
            if (dateTimeProvider == null) throw new ArgumentNullException(nameof(dateTimeProvider));
            if (!eventStartUtc.HasValue) throw new ArgumentNullException(nameof(eventStartUtc));
            // An empty uid is rejected just like null, and both throw ArgumentNullException.
            if(string.IsNullOrEmpty(clientFirebaseUid)) throw new ArgumentNullException(nameof(clientFirebaseUid));
            var metricsManager = CreateMetricsManager();
            // No event is passed, so this processor handles every start-time update it receives.
            // The same instance goes both to the runtime data adapter and to the manager.
            var multiplayerServerTimeProcessor = new MultiplayerServerTimeProcessor(messenger, dateTimeProvider, eventStartUtc.Value);
            return new MultiplayerClientDataManager(
                MultiplayerClientType.GroupRideWatch, roomId, connectionLimitationStatus,
                new BasicRiderInfoDataAdapter(settings, networkRuntimeDataUpdatePeriod, false),
                new EventRuntimeDataAdapter(dateTimeProvider, multiplayerServerTimeProcessor, eventStartUtc.Value, metricsManager.CreateRuntimeDataStatistics()),
                new WatchMainRiderDataAdapter(clientFirebaseUid),
                new DummySplitsDataAdapter(),
                new DummyKudosDataAdapter(),
                metricsManager,
                riderInfoRequestCounter,
                multiplayerServerTimeProcessor);
        }

        /// <summary>
        /// Group ride: like GroupRideWatch, but the local rider comes from eventTraining and kudos
        /// are enabled; splits stay dummy.
        /// </summary>
        private IMultiplayerClientDataManager BuildGroupRide()
        {
            if (dateTimeProvider == null) throw new ArgumentNullException(nameof(dateTimeProvider));
            if (!eventStartUtc.HasValue) throw new ArgumentNullException(nameof(eventStartUtc));
            if (eventTraining == null) throw new ArgumentNullException(nameof(eventTraining));
            var metricsManager = CreateMetricsManager();
            // Passing eventTraining makes the processor ignore start-time updates once the event
            // is running.
            var multiplayerServerTimeProcessor = new MultiplayerServerTimeProcessor(messenger, dateTimeProvider, eventStartUtc.Value, eventTraining);
            return new MultiplayerClientDataManager(
                MultiplayerClientType.GroupRide, roomId, connectionLimitationStatus,
                new BasicRiderInfoDataAdapter(settings, networkRuntimeDataUpdatePeriod,false),
                new EventRuntimeDataAdapter(dateTimeProvider, multiplayerServerTimeProcessor, eventStartUtc.Value, metricsManager.CreateRuntimeDataStatistics()),
                new GroupRideEventMainRiderDataAdapter(eventTraining),
                new DummySplitsDataAdapter(),
                new BasicKudosDataAdapter(),
                metricsManager,
                riderInfoRequestCounter,
                multiplayerServerTimeProcessor);
        }

        /// <summary>
        /// Race ride is the only type that needs both eventTraining and a splits definition.
        /// </summary>
        private IMultiplayerClientDataManager BuildRaceRide()
        {
            if (dateTimeProvider == null) throw new ArgumentNullException(nameof(dateTimeProvider));
            if (!eventStartUtc.HasValue) throw new ArgumentNullException(nameof(eventStartUtc));
            if (eventTraining == null) throw new ArgumentNullException(nameof(eventTraining));
            // A null splits array is rejected, but an empty array passes this check.
            if (splitsDefinition == null) throw new ArgumentNullException(nameof(splitsDefinition));
            var metricsManager = CreateMetricsManager();
            var multiplayerServerTimeProcessor = new MultiplayerServerTimeProcessor(messenger, dateTimeProvider, eventStartUtc.Value, eventTraining);
            return new MultiplayerClientDataManager(
                MultiplayerClientType.RaceRide, roomId, connectionLimitationStatus,
                new BasicRiderInfoDataAdapter(settings, networkRuntimeDataUpdatePeriod, false),
                new EventRuntimeDataAdapter(dateTimeProvider, multiplayerServerTimeProcessor, eventStartUtc.Value, metricsManager.CreateRuntimeDataStatistics()),
                new RaceEventMainRiderDataAdapter(eventTraining),
                new BasicSplitsDataAdapter(splitsDefinition),
                new BasicKudosDataAdapter(),
                metricsManager,
                riderInfoRequestCounter,
                multiplayerServerTimeProcessor
                );
        }

        /// <summary>
        /// Race watch: event timing and splits with no local rider, so both the main-rider and
        /// kudos adapters are dummies.
        /// </summary>
        private IMultiplayerClientDataManager BuildRaceWatch()
        {
            if (dateTimeProvider == null) throw new ArgumentNullException(nameof(dateTimeProvider));
            if (!eventStartUtc.HasValue) throw new ArgumentNullException(nameof(eventStartUtc));
            if (splitsDefinition == null) throw new ArgumentNullException(nameof(splitsDefinition));
            var metricsManager = CreateMetricsManager();
            // Built without an event, like the processor in GroupRideWatch.
            var multiplayerServerTimeProcessor = new MultiplayerServerTimeProcessor(messenger, dateTimeProvider, eventStartUtc.Value);
            return new MultiplayerClientDataManager(
                MultiplayerClientType.RaceWatch, roomId, connectionLimitationStatus,
                new BasicRiderInfoDataAdapter(settings, networkRuntimeDataUpdatePeriod,false),
                new EventRuntimeDataAdapter(dateTimeProvider, multiplayerServerTimeProcessor, eventStartUtc.Value, metricsManager.CreateRuntimeDataStatistics()),
                new DummyMainRiderDataAdapter(),
                new BasicSplitsDataAdapter(splitsDefinition),
                new DummyKudosDataAdapter(),
                metricsManager,
                riderInfoRequestCounter,
                multiplayerServerTimeProcessor
            );
        }

        /// <summary>
        /// Free-ride watch: there is no event timing, so runtime data goes through
        /// BasicRuntimeDataAdapter and a dummy time processor stands in. Only the watching client's
        /// uid is required.
        /// </summary>
        private IMultiplayerClientDataManager BuildRideWatch()
        {
            if(string.IsNullOrEmpty(clientFirebaseUid)) throw new ArgumentNullException(nameof(clientFirebaseUid));
            var metricsManager = CreateMetricsManager();
            return new MultiplayerClientDataManager(
                MultiplayerClientType.RideWatch, roomId, connectionLimitationStatus,
                new BasicRiderInfoDataAdapter(settings, networkRuntimeDataUpdatePeriod, true),
                new BasicRuntimeDataAdapter(metricsManager.CreateRuntimeDataStatistics()),
                new WatchMainRiderDataAdapter(clientFirebaseUid),
                new DummySplitsDataAdapter(),
                new DummyKudosDataAdapter(),
                metricsManager,
                riderInfoRequestCounter,
                new Sydenor.Backend.Multiplayer.DataAdapter.Dummy.DummyMultiplayerServerTimeProcessor()
            );
        }

        /// <summary>
        /// Free ride: like RideWatch, but the local training drives the main rider and kudos are
        /// enabled.
        /// </summary>
        private IMultiplayerClientDataManager BuildRide()
        {
            if (training == null) throw new ArgumentNullException(nameof(training));
            var metricsManager = CreateMetricsManager();
            return new MultiplayerClientDataManager(
                MultiplayerClientType.Ride, roomId, connectionLimitationStatus,
                new BasicRiderInfoDataAdapter(settings, networkRuntimeDataUpdatePeriod, true),
                new BasicRuntimeDataAdapter(metricsManager.CreateRuntimeDataStatistics()),
                new RideMainRiderDataAdapter(training),
                new DummySplitsDataAdapter(),
                new BasicKudosDataAdapter(),
                metricsManager,
                riderInfoRequestCounter,
                new Sydenor.Backend.Multiplayer.DataAdapter.Dummy.DummyMultiplayerServerTimeProcessor()
            );
        }
        
        /// <summary>
        /// Workout ride: the same as Ride except for WorkoutMainRiderDataAdapter and the client
        /// type.
        /// </summary>
        private IMultiplayerClientDataManager BuildWorkoutRide()
        {
            if (training == null) throw new ArgumentNullException(nameof(training));
            var metricsManager = CreateMetricsManager();
            return new MultiplayerClientDataManager(
                MultiplayerClientType.WorkoutRide, roomId, connectionLimitationStatus,
                new BasicRiderInfoDataAdapter(settings, networkRuntimeDataUpdatePeriod, true),
                new BasicRuntimeDataAdapter(metricsManager.CreateRuntimeDataStatistics()),
                new WorkoutMainRiderDataAdapter(training),
                new DummySplitsDataAdapter(),
                new BasicKudosDataAdapter(),
                metricsManager,
                riderInfoRequestCounter,
                new Sydenor.Backend.Multiplayer.DataAdapter.Dummy.DummyMultiplayerServerTimeProcessor()
            );
        }

        /// <summary>
        /// Each call makes a fresh metrics manager. Inside one Build method that same instance
        /// creates the runtime data statistics and is also handed to the manager. When no metric
        /// manager is set, or it returns null, the dummy is used.
        /// </summary>
        private IMultiplayerMetricsManager CreateMetricsManager()
        {
            return metricManager?.CreateMultiplayerMetricsManager() ?? new DummyMultiplayerMetricsManager();
        }
    }
}
