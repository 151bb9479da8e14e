/*
 * Turns a start-workout deep link into a StartTrainingCommand built from the message's workout and
 * route ids, and sends it through the injected dispatcher.
 */
using System;
using Sydenor.Backend.Utils.Training;
using Sydenor.Backend.Workout.Deeplink;
using Sydenor.UI.Sys.AppCommand;
using Sydenor.UI.Sys.UserDeepLink;
using Sydenor.UI.Training.Command;

namespace Sydenor.UI.Workout.DeepLink
{
    public class StartWorkoutResolver : DeepLinkMessageResolverBase<StartWorkoutDeepLinkMessage>
    {
        private readonly IAppCommandDispatcher commandDispatcher;

        public StartWorkoutResolver(IAppCommandDispatcher commandDispatcher)
        {
            // A missing dispatcher throws at construction rather than when the first link arrives.
            this.commandDispatcher = commandDispatcher ?? throw new ArgumentNullException(nameof(commandDispatcher));
        }

        protected override void Resolve(StartWorkoutDeepLinkMessage message)
        {
            // Unlike the free-workout path, IsFreeWorkout and the target power keep their default
            // values here.
            var settings = new TrainingPrepareSettingsData
            {
                WorkoutId = message.WorkoutId,
                RouteId = message.RouteId
            };

            commandDispatcher.Dispatch(new StartTrainingCommand(settings));
        }
    }
}
