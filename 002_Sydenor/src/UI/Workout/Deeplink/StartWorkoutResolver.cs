/*
 * Turns a start-workout deep link into a start-training command instead of a screen change: the
 * message's workout and route ids are copied into training preparation settings, and the command
 * goes to the injected app command dispatcher.
 */
using System;
using Sydenor.Backend.Sys.AppCommand;
using Sydenor.Backend.Training;
using Sydenor.Backend.Training.Command;
using Sydenor.Backend.Utils.Training;
using Sydenor.Backend.Workout.Deeplink;
using Sydenor.UI.Sys.UserDeepLink;


namespace Sydenor.UI.Workout.Deeplink
{
    public class StartWorkoutResolver : DeepLinkMessageResolverBase<StartWorkoutDeepLinkMessage>
    {
        private readonly IAppCommandDispatcher commandDispatcher;
        
        public StartWorkoutResolver(IAppCommandDispatcher commandDispatcher)
        {
            // A null dispatcher fails here at construction, not on the first resolved link.
            this.commandDispatcher = commandDispatcher ?? throw new ArgumentNullException(nameof(commandDispatcher));
        }
        
        protected override void Resolve(StartWorkoutDeepLinkMessage message)
        {
            var data = new TrainingPrepareSettingsData
            {
                WorkoutId = message.WorkoutId,
                RouteId = message.RouteId
            };

            commandDispatcher.Dispatch(new StartTrainingCommand(data));
        }
    }
}
