/*
 * Wires two buttons on a workout-creation panel. The import button pushes the workout import
 * screen and is visible only when LoadWorkoutController.IsImportWorkoutSupported is true. The
 * create button asks the URL provider for an authenticated workout-creation address and opens it,
 * falling back to the public address for the same page if anything in that attempt throws.
 */
using System;
using System.Threading.Tasks;
using Caliburn.Micro;
using Sydenor.Backend.Http.UrlProvider;
using Sydenor.Backend.Http.UrlProvider.RidersPortal;
using Sydenor.Backend.Workout.Content;
using Sydenor.Backend.Workout.Content.Container;
using Sydenor.UI.Common;
using Sydenor.UI.Common.ScreenSystem;
using Sydenor.UI.UIToolkit.Common.Elements;
using Sydenor.UI.UIToolkit.Common.Elements.Utils;
using Sydenor.UI.UIToolkit.WorkoutImport;
using Sydenor.UI.Workout;
using UnityEngine.UIElements;

namespace Sydenor.UI.UIToolkit.Detail
{
    public class WorkoutCreate : DetailContainerScript
    {
        private readonly SydenorUrlProvider urlProvider;

        /// <summary>
        /// Chains to the root-only constructor first, so the buttons and load callback are set up
        /// before the container is passed to InitContainer.
        /// </summary>
        public WorkoutCreate(VisualElement root, WorkoutUploadContainer container)
            : this(root)
        {
            InitContainer(container);
        }

        public WorkoutCreate(VisualElement root)
            : base(root)
        {
            this.RegisterContainerLoaded<WorkoutUploadContainer>(Set);

            urlProvider = IoC.Get<SydenorUrlProvider>();

            var buttonImport = root.Q<Button>("ButtonImport");
            buttonImport.Clicked(ImportWorkout);
            buttonImport.SetDisplay(LoadWorkoutController.IsImportWorkoutSupported);

            var buttonCreate = root.Q<Button>("ButtonCreate");
            buttonCreate.AsyncClicked(CreateWorkout);
        }

        public void Set(WorkoutUploadContainer container)
        {
            // Nothing to implement
        }

        private void ImportWorkout()
        {
            Screens.Push(UitkScreensManager.Instance.InstantiateScreen<WorkoutImportScreen>());
        }

        private async Task CreateWorkout()
        {
            try
            {
                var url = await urlProvider.GetAuthUrl(RidersPortalAuthUrl.WorkoutCreate);

                // The address arrives asynchronously, so the panel may have been detached by then;
                // in that case nothing is opened.
                if (IsDetached)
                {
                    return;
                }

                UIUtils.OpenUrl(url);
            }
            catch (Exception)
            {
                // Because opening the URL is also inside the try, a failure there as well as in
                // fetching the address leads to the public address.
                UIUtils.OpenUrl(urlProvider.GetPublicUrl(RidersPortalAuthUrl.WorkoutCreate.ToPublic()));
            }
        }
    }
}
