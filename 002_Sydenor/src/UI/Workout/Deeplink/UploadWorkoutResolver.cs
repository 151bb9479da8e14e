/*
 * Handles an upload-workout deep link by creating a workout import screen through the toolkit
 * screen manager's shared instance and pushing it onto the screen stack.
 */
using Sydenor.Backend.Workout.Deeplink;
using Sydenor.UI.Common.ScreenSystem;
using Sydenor.UI.Sys.UserDeepLink;
using Sydenor.UI.UIToolkit;
using Sydenor.UI.UIToolkit.WorkoutImport;

namespace Sydenor.UI.Workout.Deeplink
{
    public class UploadWorkoutResolver : DeepLinkMessageResolverBase<UploadWorkoutDeepLinkMessage>
    {
        protected override void Resolve(UploadWorkoutDeepLinkMessage message)
        {
            Screens.Push(UitkScreensManager.Instance.InstantiateScreen<WorkoutImportScreen>());
        }
    }
}
