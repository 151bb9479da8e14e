/*
 * Groups the string ids that name the spotlight swimlane containers, one for each content kind:
 * challenges, workouts, events, routes, training plans and rewards. They are const strings, so
 * their values are compiled into any code that references them.
 */
using Sydenor.Backend.ContentProvider;
using Sydenor.Backend.ContentProvider.Container;
using Sydenor.Backend.ContentProvider.Model;
using Sydenor.Backend.Spotlight.Content.Container;
using Sydenor.Backend.Spotlight.Model;

#nullable enable

namespace Sydenor.Backend.Spotlight.Content
{
    public class SpotlightContent
    {
        public const string ChallengeSwimlaneContainerId = "ChallengeSwimlaneContainerId";
        public const string WorkoutSwimlaneContainerId = "WorkoutSwimlaneContainerId";
        public const string EventSwimlaneContainerId = "EventSwimlaneContainerId";
        public const string RouteSwimlaneContainerId = "RouteSwimlaneContainerId";
        public const string TrainingPlanSwimlaneContainerId = "TrainingPlanSwimLanelaneContainerId";
        public const string RewardsSwimlaneContainerId = "RewardsSwimLanelaneContainerId";
    }
}
