/*
 * Handles SelectRouteForWorkoutCommand by asking the workout manager to update the workout's
 * route. The work is started from the synchronous Process without awaiting it. A backend error
 * with code "400", or an InvalidOperationException, shows an error toast. Any other backend error
 * code is rethrown, and other exception types are not caught here.
 */
using System;
using System.Threading.Tasks;
using ArApp.Bff.Client.Model.Exceptions;
using Sydenor.Backend.Translation;
using Sydenor.Backend.Sys.AppCommand;
using Sydenor.Backend.Workout;
using Sydenor.UI.Common.Styles;
using Sydenor.UI.Sys.AppCommand;
using Sydenor.UI.UIToolkit.Toasts;
using PeldaRia.Utils.Threading;

namespace Sydenor.UI.Workout.Command
{
    public class SelectRouteForWorkoutProcessor : AppCommandProcessorBase<SelectRouteForWorkoutCommand>
    {
        private readonly IWorkoutManager workoutManager;

        public SelectRouteForWorkoutProcessor(IWorkoutManager workoutManager)
        {
            this.workoutManager = workoutManager ?? throw new ArgumentNullException(nameof(workoutManager));
        }

        public override void Process(SelectRouteForWorkoutCommand command)
        {
            // Process returns before the route update finishes.
            ProcessAsync(command).AsyncCall();
        }

        private async Task ProcessAsync(SelectRouteForWorkoutCommand command)
        {
            try
            {
                await workoutManager.UpdateRouteForWorkout(command.WorkoutId, command.RouteId);
            }
            catch (BffApiErrorException ex)
            {
                // Only code "400" becomes a toast; any other code propagates out of the task.
                if (ex.Error.Code != "400")
                {
                    throw;
                }

                new Toast(I18n.Get("WorkoutRouteSelectionFailed"), ToastStyle.Error).Show();
            }
            catch (InvalidOperationException)
            {
                new Toast(I18n.Get("WorkoutRouteSelectionFailed"), ToastStyle.Error).Show();
            }
        }
    }
}
