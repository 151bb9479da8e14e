/*
 * Runs a workout file import as an overlay screen: the rider picks a file, the workout manager
 * uploads it, and the returned workout is shown for editing. LoadViews wires the buttons, shows
 * the loading box, adds a LoadWorkoutController and opens its file picker shortly after; the
 * picker's callback starts the async import. On success the loading box is swapped for the edit
 * box, and the id and name from the response are kept for the later save or cancel. Saving sends
 * the edited title and description and then opens the workout's detail screen, while cancelling
 * deletes the imported workout. Every failure logs, shows an error toast and closes the screen.
 */
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Sydenor.Backend.ContentProvider;
using Sydenor.Backend.Workout;
using Sydenor.Backend.Workout.Model;
using Sydenor.Backend.Translation;
using PeldaRia.Utils.Threading;
using Sydenor.UI.Common.ScreenSystem;
using Sydenor.UI.UIToolkit.Common;
using Sydenor.UI.UIToolkit.Common.Elements;
using Sydenor.UI.UIToolkit.Common.Elements.Tiles.Parts;
using Sydenor.UI.UIToolkit.Common.Elements.Utils;
using Sydenor.UI.UIToolkit.Toasts;
using Sydenor.UI.Workout;
using ArApp.Bff.Client.Model.Exceptions;
using Sydenor.UI.Common.Styles;
using Sydenor.Backend.Workout.Content;
using UnityEngine;
using UnityEngine.UIElements;
using Caliburn.Micro;


namespace Sydenor.UI.UIToolkit.WorkoutImport {
    public class WorkoutImportScreen : UitkScreen, IScaling<TrainingScaling> {
        /// <summary>
        /// ImportWorkoutAsync checks this source's cancellation state to tell a rider's cancel
        /// apart from a real failure.
        /// </summary>
        private readonly CancellationTokenSource importCts = new CancellationTokenSource();

        private IWorkoutManager workoutManager;
        private LoadWorkoutController loadWorkoutController;

        /// <summary>
        /// Kept so that an emptied title field falls back to the name the import returned.
        /// </summary>
        private string importedWorkoutInitialName;
        /// <summary>
        /// Stays 0 until an import succeeds; both the delete and the update calls send it.
        /// </summary>
        private int importedWorkoutId;

        private VisualElement importBox;
        private TextField workoutTitleField;
        private TextField workoutDescriptionField;
        private WorkoutProfile workoutProfile;
        private Button cancelLoadButton;
        private Button uploadButton;
        private VisualElement loadingBox;
        private Button cancelButton;

        public override void OnEscape() {
            Close();
        }

        public override string AnalyticName => "workout-import";

        protected override void Awake() {
            base.Awake();
            IsOverlayScreen = true;
        }

        protected override void LoadViews() {
            base.LoadViews();

            importBox = root.AssertQ("Box");
            workoutTitleField = importBox.AssertQ<TextField>("TitleField");
            workoutDescriptionField = importBox.AssertQ<TextField>("DescriptionField");
            workoutProfile = importBox.AssertQ<WorkoutProfile>("WorkoutProfile");
            cancelButton = importBox.AssertQ<Button>("CancelButton");
            uploadButton = importBox.AssertQ<Button>("UploadButton");
            loadingBox = root.AssertQ("Loading");
            cancelLoadButton = loadingBox.AssertQ<Button>("CancelButton");

            cancelButton.AsyncClicked(DeleteWorkout);
            uploadButton.AsyncClicked(OnWorkoutUpdate);
            cancelLoadButton.Clicked(CancelLoad);
            // The loading box shows first, and the edit box appears only once the import returns a
            // workout.
            importBox.SetDisplay(false);
            loadingBox.SetDisplay(true);

            workoutManager = IoC.Get<IWorkoutManager>();
            loadWorkoutController = gameObject.AddComponent<LoadWorkoutController>();
            loadWorkoutController.OnWorkoutFileLoad = ImportWorkout;
            // The picker is opened from a UI Toolkit scheduled callback 100 ms later, not directly
            // inside LoadViews.
            root.schedule.Execute(() => {
                loadWorkoutController.OpenFilePicker(Close);
            }).ExecuteLater(100);
        }

        public override void Close() {
            // The null-conditional covers a Close that happens before LoadViews has added the
            // controller.
            loadWorkoutController?.CloseBrowser();
            base.Close();
        }

        protected override void SetUpNavigation(UitkNavigation navigationToSet) {
            // Every focusable element sends all four directions back to root, and default focus
            // goes to uploadButton with cancelLoadButton as the second target.
            var allFocusableViews = root.Query().Where(x => x.focusable).ToList();
            foreach (var item in allFocusableViews) {
                item.Navigation(navigation).Left(root).Right(root).Up(root).Down(root);
            }
            navigationToSet.Default = new UitkNavigation.NavTarget(uploadButton, cancelLoadButton);
        }
        private void ImportWorkout(string fileName, string content) {
            // Bridges the synchronous file-loaded callback to the async import, which is started
            // without being awaited here.
            ImportWorkoutAsync(fileName, content).AsyncCall(null, null, "ImportWorkout");
        }

        private async Task ImportWorkoutAsync(string fileName, string content) {
            ImportWorkoutDialogViewModel loadWorkoutResponse;
            try {
                loadWorkoutResponse = await workoutManager.ImportWorkoutAsync(fileName, content, importCts.Token);
            } catch (System.Exception) when (importCts.IsCancellationRequested) {
                // The rider's cancel already closed the screen, so it shows no error.
                return;
            } catch (BffApiException e) {
                // An HTTP 400 status means the server rejected the file, so it gets its own toast
                // text; any other status gets the general failure message.
                if ((int)e.StatusCode == 400) {
                    OnFail(e, "The workout file is invalid", "WorkoutImportFailedInvalidFile");
                } else {
                    OnFail(e, "Failed to import workout", "WorkoutImportFailed");
                }
                return;
            } catch (System.Exception e) {
                OnFail(e, "Failed to import workout", "WorkoutImportFailed");
                return;
            }
            // Unity's overloaded equality makes a destroyed screen compare equal to null, so a
            // screen closed during the await does not touch its views.
            if (this == null) {
                return;
            }

            if (loadWorkoutResponse != null) {
                workoutTitleField.value = loadWorkoutResponse.Name;
                workoutDescriptionField.value = loadWorkoutResponse.Description;
                // The profile's total is the sum of segment durations, e.g. segments of 300 and
                // 600 give 900.
                workoutProfile.SetData(loadWorkoutResponse.Segments, loadWorkoutResponse.Segments.Sum(x => x.Duration));
                importedWorkoutId = loadWorkoutResponse.WorkoutId;
                importedWorkoutInitialName = loadWorkoutResponse.Name;
                loadingBox.SetDisplay(false);
                importBox.SetDisplay(true);
                Focus(uploadButton);
            }
            else if (!importCts.IsCancellationRequested) {
                OnFail(null, "Failed to import workout", "WorkoutImportFailed");
            } else {
                Close();
            }
        }

        private void CancelLoad() {
            importCts.Cancel();
            Close();
        }

        private async Task DeleteWorkout() {
            try {
                await workoutManager.DeleteWorkoutAsync(importedWorkoutId);
            } catch (System.Exception e) {
                OnFail(e, "Failed to delete workout", "WorkoutImportFailed");
                return;
            }
            Close();
        }

        private async Task OnWorkoutUpdate() {
            try {
                // A blank or whitespace-only title such as "  " sends the initial imported name
                // instead, and CancellationToken.None keeps the update independent of importCts.
                await workoutManager.UpdateWorkoutAsync(importedWorkoutId, string.IsNullOrWhiteSpace(workoutTitleField.value) ? importedWorkoutInitialName : workoutTitleField.value, workoutDescriptionField.value, CancellationToken.None);
            } catch (System.Exception e) {
                OnFail(e, "Failed to update workout", "WorkoutImportFailed");
                return;
            }
            // The overlay closes first, then the detail screen for the imported id is pushed.
            Close();
            Screens.Push(new WorkoutDetailScreenAddress(importedWorkoutId));
        }

        private void OnFail(System.Exception e, string logMsg, string toastMessageKey = "WorkoutImportFailed") {
            if (e != null) {
                // Logging happens only when there is an exception, but the toast and Close always
                // happen.
                UitkScreen.Log.Warn(e, "{Log}: {Err}", logMsg, e.Message);
            }
            new Toast(I18n.Get(toastMessageKey), ToastStyle.Error).Show(null, true);
            Close();
        }
    }
}
