using System;
using System.Collections.Generic;
using System.Linq;
using Caliburn.Micro;
using Sydenor.Backend.Achievement;
using Sydenor.Backend.Career.Levels;

namespace Sydenor.Backend.Career.Session
{
    /// <summary>
    /// Experience a rider earns in one training activity. Crossing a level threshold publishes
    /// CareerLevelChangedMessage; the manager adds the total to the career on SaveSession.
    /// </summary>
    public class CareerTrainingSession
    {
        // Each goal a ride moves takes the ride's value named by the goal's id.
        private static readonly CareerAchievementGoalCalculationRule[] AchievementGoalRules = Enum.GetValues<CareerInAppUpdateableAchievementsGoals>()
            .Where(name => name != CareerInAppUpdateableAchievementsGoals.Unknown)
            .Select(name => new CareerAchievementGoalCalculationRule(name, (goal, ride) => goal.Value = ride.GetValueOrDefault(goal.Id))).ToArray();

        private readonly ICareerStatusProvider statusProvider;

        public CareerTrainingSessionState State { get; private set; } = CareerTrainingSessionState.Initialized;
        public Guid ActivityLocalId { get; private set; }
        public double PedallingExperience { get; private set; }
        public double AchievementsExperience { get; private set; }
        public double Experience => PedallingExperience + AchievementsExperience;
        public int? CurrentLevelIndex { get; private set; }

        public CareerTrainingSession(ICareerStatusProvider statusProvider)
        {
            this.statusProvider = statusProvider;
        }

        public void Start(Guid activityLocalId)
        {
            ActivityLocalId = activityLocalId;
            State = CareerTrainingSessionState.Running;
            statusProvider.GetCurrentLevel(out var index);
            CurrentLevelIndex = index;
        }

        public void Terminate() => State = CareerTrainingSessionState.Terminated;

        public void AddPedallingExperience(double experience) => AddExperience(experience, false);

        public void AddAchievementExperience(double experience) => AddExperience(experience, true);

        /// <summary>
        /// The ride's values so far (distance and elevation in m, moving time in s, kcal) are the increments of the
        /// unlocked achievements not yet completed. One they complete is marked completed (its UnlockedAt), so it is
        /// published once, and its experience reward counts as achievement experience.
        /// </summary>
        public void UpdateAchievements(double distance, double elevation, double movingTime, double kcal)
        {
            if (State != CareerTrainingSessionState.Running) return;
            var ride = new Dictionary<string, double>
            {
                [CareerInAppUpdateableAchievementsGoals.DistanceInMeters.ConvertToString()] = distance,
                [CareerInAppUpdateableAchievementsGoals.ElevationInMeters.ConvertToString()] = elevation,
                [CareerInAppUpdateableAchievementsGoals.MovingTimeInSeconds.ConvertToString()] = movingTime,
                [CareerInAppUpdateableAchievementsGoals.KCalBurned.ConvertToString()] = kcal,
            };
            var increments = AchievementGoalRules.ToDictionary(rule => rule.Name, rule =>
            {
                var goal = new CareerAchievementGoalData { Id = rule.Name.ConvertToString() };
                rule.CalculationFunc(goal, ride);
                return goal;
            });
            var all = statusProvider.GetCareerAchievements();
            foreach (var achievement in statusProvider.GetCareerAchievements(a => !a.IsCompleted() && a.IsUnlocked(all) && a.IsCompleted(increments)))
            {
                achievement.UnlockedAt = DateTime.UtcNow;
                AddAchievementExperience(achievement.ExperienceReward);
                IoC.Get<IEventAggregator>()?.PublishOnUIThread(new CareerAchievementCompletedMessage(achievement));
            }
        }

        private void AddExperience(double experience, bool achievement)
        {
            if (State != CareerTrainingSessionState.Running || experience <= 0) return;
            if (achievement) AchievementsExperience += experience; else PedallingExperience += experience;

            var total = (statusProvider.GetCareerInfo()?.ExperienceOverall ?? 0) + (int)Experience;
            var next = statusProvider.GetNextLevel(out _);
            // The provider's next level is relative to the stored experience, so count every
            // threshold this session's experience has passed.
            var index = CurrentLevelIndex ?? -1;
            var reached = index;
            for (var level = next; level != null && level.Experience <= total; level = NextAfter(reached))
            {
                reached++;
            }

            if (reached == index) return;
            CurrentLevelIndex = reached;
            IoC.Get<IEventAggregator>()?.PublishOnUIThread(new CareerLevelChangedMessage(new CareerLevelChange
            {
                PreviousLevelIndex = index,
                NewLevelIndex = reached,
                CurrentMainLevel = (statusProvider as CareerManager)?.GetMainLevelByIndex(reached)
            }));
        }

        private CareerLevelData NextAfter(int levelIndex) => (statusProvider as CareerManager)?.GetLevelByIndex(levelIndex + 1);
    }
}
