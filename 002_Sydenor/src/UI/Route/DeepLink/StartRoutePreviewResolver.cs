/*
 * Handles the route-preview deep link by building preview training settings from the message's
 * route detail file path and dispatching a start-training command.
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
    public class StartRoutePreviewResolver : DeepLinkMessageResolverBase<StartRoutePreviewDeepLinkMessage>
    {
        private readonly IAppCommandDispatcher commandDispatcher;

        public StartRoutePreviewResolver(IAppCommandDispatcher commandDispatcher)
        {
            // A null dispatcher fails at construction, so Resolve never has to check it.
            this.commandDispatcher = commandDispatcher ?? throw new ArgumentNullException(nameof(commandDispatcher));
        }

        protected override void Resolve(StartRoutePreviewDeepLinkMessage message)
        {
            var settings = TrainingPrepareSettingsData.CreateRouteCreatorPreview(message.RouteDetailFilePath);
            commandDispatcher.Dispatch(new StartTrainingCommand(settings, null));
        }
    }
}
