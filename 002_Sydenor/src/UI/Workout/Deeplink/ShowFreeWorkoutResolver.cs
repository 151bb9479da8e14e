using System;
using Sydenor.Backend.ContentProvider;
using Sydenor.Backend.Workout.Deeplink;
using Sydenor.UI.Common.Content.Screens;
using Sydenor.UI.Sys.UserDeepLink;

namespace Sydenor.UI.Workout.DeepLink
{
    /// <summary>
    /// Opens the free workout detail screen when its deep link arrives; the message carries no data
    /// used here.
    /// </summary>
    public class ShowFreeWorkoutResolver : DeepLinkMessageResolverBase<ShowFreeWorkoutDeepLinkMessage>
    {
        private readonly AddressableScreensController screenController;

        /// <summary>
        /// A null screen controller is rejected at construction rather than at the first deep link.
        /// </summary>
        public ShowFreeWorkoutResolver(AddressableScreensController screenController)
        {
            if (screenController == null)
            {
                throw new ArgumentNullException(nameof(screenController));
            }
            this.screenController = screenController;
        }

        protected override void Resolve(ShowFreeWorkoutDeepLinkMessage message)
        {
            screenController.NavigateTo(new FreeWorkoutDetailScreenAddress());
        }
    }
}
