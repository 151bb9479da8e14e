/*
 * Builds the fixed snapshot shown in the pause menu. The abstract base copies the values every
 * ride has from the training and its rider, then each subclass adds what its training type tracks.
 * RiderCurrentPosition starts as the rider's distance, and subclasses may overwrite it: with the
 * route distance, or with the workout time. Every snapshot also carries a career view that adds
 * this ride's rounded experience to the stored career total.
 */
using System;
using Sydenor.Backend.Career;
using Sydenor.Backend.Career.Model;
using Sydenor.Backend.Route.Detail;
using Sydenor.Backend.Training.FreeStyleWorkout;
using Sydenor.Backend.Training.Riders;
using Sydenor.Backend.Training.Workout.ControlWorkout;
using Sydenor.Backend.Workout.Model;
using Sydenor.Backend.WeeklyGoal;
using PeldaRia.Utils.Units;

namespace Sydenor.Backend.Training.Menu.Model
{
    /// <summary>
    /// Where the user's career stands with this ride's experience counted in. Invalid when the
    /// career is not known.
    /// </summary>
    public class TrainingPausedStatsCareerViewModel
    {
        /// <summary>
        /// With no career manager or no career info, every property keeps its default, so Invalid
        /// is true and IsInLastLevel is also true.
        /// </summary>
        public TrainingPausedStatsCareerViewModel(CareerManager careerManager, int earnedExperience)
        {
            var info = careerManager?.GetCareerInfo();
            if (info == null)
                return;
            // For example, a stored total of 1200 and 35 earned gives 1235, and both level lookups
            // use that sum.
            ExperienceOverall = info.ExperienceOverall + earnedExperience;
            CurrentLevel = careerManager.GetLevelByExperienceViewModel(ExperienceOverall);
            NextLevel = careerManager.GetNextLevelByExperienceViewModel(ExperienceOverall);
        }

        public int ExperienceOverall { get; }
        public CareerLevelViewModel CurrentLevel { get; }
        public CareerLevelViewModel NextLevel { get; }
        public bool Invalid => CurrentLevel == null;
        public bool IsInLastLevel => NextLevel == null;
    }

    /// <summary>
    /// What the pause menu shows of the ride so far: distances m, climb m, times s, energy kcal.
    /// </summary>
    public abstract class TrainingPausedStatsViewModel
    {
        /// <summary>
        /// Values are read once here, so the snapshot does not follow the ride afterwards.
        /// </summary>
        protected TrainingPausedStatsViewModel(ITraining training, RealRider rider, string title, CareerManager careerManager, UnitSystem unitSystem)
        {
            TrainingTitle = title ?? string.Empty;
            UnitSystem = unitSystem;
            MovingTimeInSeconds = training.Time;
            RiderDistance = rider.Distance;
            RiderCurrentPosition = rider.Distance;
            RiderBurnedKCal = rider.BurnedKCal;
            // Only a BaseRouteRider has a climb, and a negative climb is shown as 0.
            RiderClimb = rider is BaseRouteRider routeRider ? Math.Max(0, routeRider.Climb) : 0;
            // A rider without a power buffer shows an average of 0.
            RiderAvgPower = rider.PowerBuffer?.Average ?? 0;
            RiderFtp = rider.Ftp;
            RiderWeight = rider.Weight;
            // Rounds away from zero, so 12.5 becomes 13; a training without a career session earns
            // 0.
            EarnedExperience = (int)Math.Round(training.CareerSession?.Experience ?? 0, MidpointRounding.AwayFromZero);
            // This must follow the EarnedExperience assignment, because the career view adds that
            // value.
            CareerSnapshot = new TrainingPausedStatsCareerViewModel(careerManager, EarnedExperience);
        }

        public string TrainingTitle { get; }
        public UnitSystem UnitSystem { get; }
        public double MovingTimeInSeconds { get; }
        public double RiderDistance { get; }
        public double RiderCurrentPosition { get; protected set; }
        public double RiderBurnedKCal { get; }
        public double RiderClimb { get; }
        public double RiderAvgPower { get; }
        public double RiderFtp { get; }
        public double RiderWeight { get; }
        public int EarnedExperience { get; }
        public TrainingPausedStatsCareerViewModel CareerSnapshot { get; }
    }

    /// <summary>
    /// The route's coins are earned along the way in proportion to the distance done.
    /// </summary>
    public class RouteTrainingPausedStatsViewModel : TrainingPausedStatsViewModel
    {
        /// <summary>
        /// The title is the route name, and an empty string when the route data or its overview is
        /// missing.
        /// </summary>
        public RouteTrainingPausedStatsViewModel(RouteTraining training, CareerManager careerManager, WeeklyGoalManager weeklyGoalManager, UnitSystem unitSystem)
            : base(training, training.MainRider, training.RouteData?.RouteOverview?.Name, careerManager, unitSystem)
        {
            Route = training.RouteData;
            RiderCurrentPosition = training.MainRider.RouteDistance;
            var length = Route?.RouteOverview?.DistanceMeters ?? 0;
            // done is a fraction in [0, 1]. For example, 5000 m of a 20000 m route gives 0.25, so
            // PercentDistanceDone is 25 and RemainingDistance is 15000. Riding past the end clamps
            // to 1, and a route length of 0 gives 0%.
            var done = length > 0 ? Math.Clamp(RiderCurrentPosition / length, 0, 1) : 0;
            PercentDistanceDone = done * 100;
            RemainingDistance = Math.Max(0, length - RiderCurrentPosition);
            var coins = Route?.RouteOverview?.CoinsForCompletion ?? 0;
            // The cast truncates: 90 coins at 0.25 gives 22 gained, leaving 68 to gain, so the two
            // always add up to the route's total.
            CoinsGained = (int)(coins * done);
            CoinsToGain = coins - CoinsGained;
        }

        public RouteDetail Route { get; }
        public double PercentDistanceDone { get; }
        public double RemainingDistance { get; }
        public int CoinsGained { get; }
        public int CoinsToGain { get; }
    }

    /// <summary>
    /// RiderCurrentPosition is the time (s) into the workout.
    /// </summary>
    public class WorkoutTrainingPausedStatsViewModel : TrainingPausedStatsViewModel
    {
        /// <summary>
        /// The title is the workout name, and RiderCurrentPosition becomes the workout time instead
        /// of the distance.
        /// </summary>
        public WorkoutTrainingPausedStatsViewModel(WorkoutTraining training, CareerManager careerManager, WeeklyGoalManager weeklyGoalManager, UnitSystem unitSystem)
            : base(training, training.MainRider, training.Workout?.Name, careerManager, unitSystem)
        {
            Workout = training.Workout;
            RiderCurrentPosition = training.WorkoutTime;
        }

        public WorkoutDetail Workout { get; }
    }

    public class PowerControlWorkoutTrainingPausedStatsViewModel : TrainingPausedStatsViewModel
    {
        public PowerControlWorkoutTrainingPausedStatsViewModel(PowerControlWorkoutTraining training, CareerManager careerManager, WeeklyGoalManager weeklyGoalManager, UnitSystem unitSystem)
            : base(training, training.MainRider, training.RouteData?.RouteOverview?.Name, careerManager, unitSystem)
        {
            // TargetPower is the training's TargetValue as read at pause time.
            TargetPower = training.TargetValue;
        }

        public double TargetPower { get; }
    }

    public class SlopeControlWorkoutTrainingPausedStatsViewModel : TrainingPausedStatsViewModel
    {
        public SlopeControlWorkoutTrainingPausedStatsViewModel(SlopeControlWorkoutTraining training, CareerManager careerManager, WeeklyGoalManager weeklyGoalManager, UnitSystem unitSystem)
            : base(training, training.MainRider, training.RouteData?.RouteOverview?.Name, careerManager, unitSystem)
        {
            // TargetSlope is the training's TargetValue as read at pause time.
            TargetSlope = training.TargetValue;
        }

        public double TargetSlope { get; }
    }

    /// <summary>
    /// A free-style workout's pause stats: what every ride shows, titled with the route's name.
    /// </summary>
    public class FreeStyleWorkoutTrainingPausedStatsViewModel : TrainingPausedStatsViewModel
    {
        public FreeStyleWorkoutTrainingPausedStatsViewModel(FreeStyleWorkoutTraining training, CareerManager careerManager, UnitSystem unitSystem)
            : base(training, training.MainRider, training.RouteData?.RouteOverview?.Name, careerManager, unitSystem)
        {
        }
    }
}
