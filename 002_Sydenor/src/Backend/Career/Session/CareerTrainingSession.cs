using System;
using Caliburn.Micro;
using Sydenor.Backend.Career.Levels;

namespace Sydenor.Backend.Career.Session
{
    /// <summary>
    /// Experience a rider earns in one training activity. Crossing a level threshold publishes
    /// CareerLevelChangedMessage; the manager adds the total to the career on SaveSession.
    /// </summary>
    public class CareerTrainingSession
    {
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
