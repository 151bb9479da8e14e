/*
 * Command that carries the settings for starting a training and an optional callback to run when
 * that training ends.
 */
using System;
using Sydenor.Backend.Training;
using Sydenor.Backend.Utils.Training;
using Sydenor.Backend.Sys.AppCommand;

namespace Sydenor.Backend.Training.Command
{
    public class StartTrainingCommand : IAppCommand
    {
        public TrainingPrepareSettingsData TrainingSettings { get; }
        public Action OnEndTrainingAction { get; }

        public StartTrainingCommand(TrainingPrepareSettingsData trainingSettings, Action onEndTrainingAction = null)
        {
            TrainingSettings = trainingSettings;
            // The stored action always exists, even when no callback was passed. Callers can
            // invoke it without a null check. The virtual hook is resolved when the lambda runs,
            // so a subclass override of OnEndOfTraining takes effect.
            OnEndTrainingAction = () => OnEndOfTraining(onEndTrainingAction);
        }

        /// <summary>Runs when the training ends; a subclass may do more around the caller's callback.</summary>
        protected virtual void OnEndOfTraining(Action onEndTrainingAction) => onEndTrainingAction?.Invoke();
    }
}
