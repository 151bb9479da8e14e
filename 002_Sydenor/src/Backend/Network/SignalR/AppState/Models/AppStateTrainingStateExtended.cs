/*
 * Maps a training's TrainingState onto the AppStateTrainingState value sent to the client, one for
 * one for Finished, Paused, Prepared and Running, while any other value becomes None.
 */
using Sydenor.Backend.Training;

namespace Sydenor.Backend.Network.SignalR.AppState.Models
{
    public static class AppStateTrainingStateExtended
    {
        public static AppStateTrainingState ToAppTrainingState(this TrainingState trainingState)
        {
            return trainingState switch
            {
                TrainingState.Finished => AppStateTrainingState.Finished,
                TrainingState.Paused => AppStateTrainingState.Paused,
                TrainingState.Prepared => AppStateTrainingState.Prepared,
                TrainingState.Running => AppStateTrainingState.Running,
                _ => AppStateTrainingState.None
            };
        }
    }
}
