/*
 * Builds every kind of training around one main rider made from the signed-in user's profile. Each
 * public Create method picks the rider kind (route, free ride or workout). It then fills in the
 * rider's settings, career session, avatar and profile numbers through the private helpers, and
 * records the training. The helpers read the current user afresh each time, so a signed-in user is
 * required throughout.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Sydenor.Backend.Activity.Model;
using Sydenor.Backend.AR.Avatar;
using Sydenor.Backend.Avatar;
using Sydenor.Backend.Avatar.Model;
using Sydenor.Backend.Career;
using Sydenor.Backend.Career.Session;
using Sydenor.Backend.DeviceSet;
using Sydenor.Backend.Event.Model;
using Sydenor.Backend.FeatureFlags;
using Sydenor.Backend.Route;
using Sydenor.Backend.Route.Detail;
using Sydenor.Backend.Training.FreeRide;
using Sydenor.Backend.Training.FreeStyleWorkout;
using Sydenor.Backend.Training.Riders;
using Sydenor.Backend.Training.Riders.Settings;
using Sydenor.Backend.Training.Route;
using Sydenor.Backend.Training.Workout;
using Sydenor.Backend.Training.Workout.ControlWorkout;
using Sydenor.Backend.User;
using Sydenor.Backend.User.Model;
using Sydenor.Backend.Workout.Model;
using PeldaRia.Trajectories;

namespace Sydenor.Backend.Training
{
    /// <summary>
    /// Creates the user's trainings: the main rider rides the given route with the user's weight
    /// and FTP, its power read from the bike device set, and earns career experience. The
    /// trainings created are kept until ClearAllTrainings.
    /// </summary>
    public class TrainingManager
    {
        /// <summary>
        /// Every rider built here gets id 0, so each training's own rider has the same id whatever
        /// its kind.
        /// </summary>
        private const int MainRiderId = 0;

        private readonly IUserProfileManager userProfileManager;
        private readonly DeviceSetManager deviceSetManager;
        private readonly CareerManager careerManager;
        private readonly IUserSettingsManager userSettingsManager;
        private readonly IUserAvatarManager userAvatarManager;
        private readonly IAssetInstanceManager assetInstanceManager;
        /// <summary>
        /// Grows with each created training; nothing removes a single one.
        /// </summary>
        private readonly List<ITraining> trainings = new();

        public TrainingManager(IUserProfileManager userProfileManager, DeviceSetManager deviceSetManager,
            CareerManager careerManager, IUserAvatarManager userAvatarManager, IAssetInstanceManager assetInstanceManager,
            IUserSettingsManager userSettingsManager, IFeatureFlagManager featureFlagManager)
        {
            this.userProfileManager = userProfileManager;
            this.deviceSetManager = deviceSetManager;
            this.careerManager = careerManager;
            this.userSettingsManager = userSettingsManager;
            this.userAvatarManager = userAvatarManager;
            this.assetInstanceManager = assetInstanceManager;
        }

        public IReadOnlyList<ITraining> Trainings => trainings;

        /// <summary>
        /// Returns the first training of type T, in creation order, that satisfies predicate, or
        /// null when none does.
        /// </summary>
        public T GetTraining<T>(Func<T, bool> predicate) where T : class, ITraining =>
            trainings.OfType<T>().FirstOrDefault(predicate);

        public void ClearAllTrainings() => trainings.Clear();

        /// <summary>
        /// Route, race and group ride trainings share one route-rider setup; only the training type
        /// and its event detail differ.
        /// </summary>
        public RouteTraining CreateRouteTraining(RouteDetail route, Trajectory trajectory, ActivityTrainingType type, Guid sessionId) =>
            Add(new RouteTraining(CreateRouteRider(trajectory), sessionId, route, type));

        public RaceTraining CreateOnlineRaceTraining(RouteDetail route, Trajectory trajectory, EventRaceDetail race, Guid sessionId) =>
            Add(new RaceTraining(CreateRouteRider(trajectory), sessionId, route, race));

        public GroupRideTraining CreateGroupRideTraining(RouteDetail route, Trajectory trajectory, EventGroupRideDetail groupRide, Guid sessionId) =>
            Add(new GroupRideTraining(CreateRouteRider(trajectory), sessionId, route, groupRide));

        /// <summary>
        /// true marks the free-ride rider as warm-up or cool-down; the free-style and control
        /// workouts below pass false.
        /// </summary>
        public WarmupTraining CreateWarmUpTraining(RouteDetail route, Trajectory trajectory, Guid sessionId) =>
            Add(new WarmupTraining(CreateFreeRideRider(trajectory, true), route, sessionId));

        public CooldownTraining CreateCoolDownTraining(RouteDetail route, Trajectory trajectory, Guid sessionId) =>
            Add(new CooldownTraining(CreateFreeRideRider(trajectory, true), route, sessionId));

        public FreeStyleWorkoutTraining CreateFreeStyleWorkoutTraining(RouteDetail route, double targetPower, Guid sessionId)
        {
            // Unlike the others, this one builds its trajectory from the route itself instead of
            // taking one.
            var training = new FreeStyleWorkoutTraining(CreateFreeRideRider(RouteUtils.TrajectoryForRoute(route), false), route, sessionId)
            {
                TargetPower = targetPower
            };
            return Add(training);
        }

        public PowerControlWorkoutTraining CreatePowerControlWorkoutTraining(RouteDetail route, Trajectory trajectory, float targetValue, Guid sessionId) =>
            Add(new PowerControlWorkoutTraining(CreateFreeRideRider(trajectory, false, global::Sydenor.Backend.Workout.ControlWorkout.ControlWorkoutType.Power),
                route, targetValue, sessionId));

        public SlopeControlWorkoutTraining CreateSlopeControlWorkoutTraining(RouteDetail route, Trajectory trajectory, float targetValue, Guid sessionId) =>
            Add(new SlopeControlWorkoutTraining(CreateFreeRideRider(trajectory, false, global::Sydenor.Backend.Workout.ControlWorkout.ControlWorkoutType.Slope),
                route, targetValue, sessionId));

        public WorkoutTraining CreateWorkoutTraining(WorkoutDetail workout, RouteDetail route, Trajectory trajectory, Guid sessionId)
        {
            // GetUser must return a user here; Username and Ftp are read without a null check.
            var user = userProfileManager.GetUser();
            var rider = new WorkoutRider(CreateSettings(trajectory), deviceSetManager.BikeDeviceSet, MainRiderId, user.Username,
                user.Ftp, workout) { CareerSession = CreateCareerSession(), AvatarSetup = UserAvatar() };
            WithProfile(rider);
            // The workout's FTP-test flag decides the activity type recorded.
            var type = workout.IsFtpTest ? ActivityTrainingType.WorkoutFtpTest : ActivityTrainingType.Workout;
            return Add(new WorkoutTraining(rider, route, sessionId, type)
            {
                ValvoLiaAthlete = userSettingsManager.GetLocalSettings()?.ValvoLiaAthleteInfo
            });
        }

        private RouteRider CreateRouteRider(Trajectory trajectory)
        {
            var user = userProfileManager.GetUser();
            // Same steps as the free-ride and workout riders: settings from the trajectory, the
            // bike device set, id 0, name and FTP, then career, avatar and profile.
            return WithProfile(new RouteRider(CreateSettings(trajectory), deviceSetManager.BikeDeviceSet, MainRiderId, user.Username, user.Ftp)
            {
                CareerSession = CreateCareerSession(),
                AvatarSetup = UserAvatar()
            });
        }

        private FreeRideRider CreateFreeRideRider(Trajectory trajectory, bool warmupOrCooldown,
            global::Sydenor.Backend.Workout.ControlWorkout.ControlWorkoutType? controlWorkoutType = null)
        {
            var user = userProfileManager.GetUser();
            return WithProfile(new FreeRideRider(CreateSettings(trajectory), deviceSetManager.BikeDeviceSet, MainRiderId, user.Username,
                user.Ftp, warmupOrCooldown, controlWorkoutType) { CareerSession = CreateCareerSession(), AvatarSetup = UserAvatar() });
        }

        // The user's own rider rides the bike of the avatar the user set up.
        private RiderSettings CreateSettings(Trajectory trajectory) => new()
        {
            Weight = userProfileManager.GetUser().Weight,
            Route = trajectory,
            BikePhysicalModelProperties = UserAvatar()?.GetBikePropertiesFromSetup(assetInstanceManager),
        };

        /// <summary>
        /// Fetched on every call, so one rider reads the current setup twice: once for its bike and
        /// once for AvatarSetup.
        /// </summary>
        private UserAvatarSetup UserAvatar() => userAvatarManager.GetCurrentUserAvatarSetup();

        // The user's own rider carries the profile's numbers and zones, which the ride screen and the activity's user snapshot read.
        private T WithProfile<T>(T rider) where T : RealRider
        {
            // Read again here rather than passed in, so the profile numbers are those of the user
            // at the moment the rider is made.
            var user = userProfileManager.GetUser();
            var zones = userProfileManager.GetUserZones();
            // The activity made of the ride, and the stored copy it is uploaded again from, belong to this user.
            rider.FirebaseUid = user.FirebaseUid;
            rider.FtpSource = user.FtpSource;
            rider.MaxHeartRate = user.MaxHeartRate;
            rider.Age = user.Age;
            rider.Height = user.Height;
            // When zones are missing, both zone lists are null.
            rider.PowerZones = zones?.GetZone(ZoneType.Power);
            rider.HrZones = zones?.GetZone(ZoneType.HeartRate);
            return rider;
        }

        /// <summary>
        /// With no career manager, the rider gets no career session.
        /// </summary>
        private CareerTrainingSession CreateCareerSession() => careerManager == null ? null : new CareerTrainingSession(careerManager);

        /// <summary>
        /// Returns the same instance with its own type, so each Create method can be one
        /// expression.
        /// </summary>
        private T Add<T>(T training) where T : ITraining
        {
            trainings.Add(training);
            return training;
        }
    }
}
