/*
 * Resolves a workout-detail deep link by navigating to the detail screen of the message's workout
 * id, passing null for the address's other two arguments.
 */
using System;
using Sydenor.Backend.ContentProvider;
using Sydenor.Backend.Workout.Content;
using Sydenor.Backend.Workout.Deeplink;
using Sydenor.UI.Common.Content.Screens;
using Sydenor.UI.Sys.UserDeepLink;

namespace Sydenor.UI.Workout.DeepLink
{
    public class ShowWorkoutDetailResolver : DeepLinkMessageResolverBase<ShowWorkoutDetailDeepLinkMessage>
    {
        private readonly AddressableScreensController screenController;

        public ShowWorkoutDetailResolver(AddressableScreensController screenController)
        {
            // A null controller is rejected at construction, so Resolve can use the field without
            // a check.
            if (screenController == null)
            {
                throw new ArgumentNullException(nameof(screenController));
            }
            this.screenController = screenController;
        }

        protected override void Resolve(ShowWorkoutDetailDeepLinkMessage message)
        {
            screenController.NavigateTo(new WorkoutDetailScreenAddress(message.WorkoutId, null, null));
        }
    }
}
