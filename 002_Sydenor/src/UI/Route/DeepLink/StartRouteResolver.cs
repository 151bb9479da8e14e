/*
 * Handles the start-route deep link by building ride settings for the message's route id and
 * dispatching a start-training command through the injected dispatcher.
 */
using System;
using Sydenor.Backend.Route.DeepLink;
using Sydenor.Backend.Sys.AppCommand;
using Sydenor.Backend.Training.Command;
using Sydenor.Backend.Utils.Training;
using Sydenor.UI.Common.ScreenSystem;
using Sydenor.UI.Sys.UserDeepLink;

namespace Sydenor.UI.Route.DeepLink
{
    public class StartRouteResolver : DeepLinkMessageResolverBase<StartRouteDeepLinkMessage>
    {
        private readonly IAppCommandDispatcher commandDispatcher;

        public StartRouteResolver(IAppCommandDispatcher commandDispatcher)
        {
            // A null dispatcher is rejected when the resolver is constructed, so a bad setup fails
            // before any deep link arrives.
            this.commandDispatcher = commandDispatcher ?? throw new ArgumentNullException(nameof(commandDispatcher));
        }

        protected override void Resolve(StartRouteDeepLinkMessage message)
        {
            var settings = TrainingPrepareSettingsData.CreateRide(message.RouteId, false, false, false);

            commandDispatcher.Dispatch(new StartTrainingCommand(settings, null));
        }
    }
}
