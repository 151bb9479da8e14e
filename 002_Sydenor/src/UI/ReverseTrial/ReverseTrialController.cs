/*
 * Watches a real-rider training while the user is in a free-meters trial state, passes the
 * training time and main rider distance to the reverse-trial manager on each Update, and raises a
 * callback once that manager reports that riding can no longer continue. Init must supply the
 * manager, settings and training before Update does anything; until then ShouldUpdate is false and
 * both meter properties read zero.
 */
using System;
using Sydenor.Backend.Activity.Model;
using Sydenor.Backend.Translation;
using Sydenor.Backend.Training;
using Sydenor.Backend.Training.Riders;
using Sydenor.Backend.Training.Settings;
using Sydenor.Backend.User.ReverseTrial;
using PeldaRia.UI.Controller;

namespace Sydenor.UI.ReverseTrial {
public class ReverseTrialController : MonoBehaviourWithLog {
    private ReverseTrialManager reverseTrialManager;
    private TrainingScreenSettings settings;
    private IRealRiderTraining<BaseRouteRider> training;

    public Action OnTrialExceededAction { get; set; }

    /// <summary>
    /// Tutorial, Unspecified and CreatorPreview trainings never count meters, and neither does a
    /// user outside the free-meters state.
    /// </summary>
    public bool ShouldUpdate => reverseTrialManager != null && settings != null && training != null &&
                                settings.ActivityTrainingType != ActivityTrainingType.Tutorial &&
                                settings.ActivityTrainingType != ActivityTrainingType.Unspecified &&
                                settings.ActivityTrainingType != ActivityTrainingType.CreatorPreview &&
                                reverseTrialManager.IsInFreeMetersState;


    public float MetersRidden => reverseTrialManager?.MetersRidden ?? 0f;

    public double TotalMetersAvailable => reverseTrialManager?.TotalMetersAvailable ?? 0;

    public void Init(ReverseTrialManager manager, TrainingScreenSettings trainingSettings, IRealRiderTraining<BaseRouteRider> newTraining) {
        reverseTrialManager = manager;
        settings = trainingSettings;
        training = newTraining;
    }

    public void Update() {
        if (!ShouldUpdate) {
            return;
        }

        reverseTrialManager.UpdateTraining(training.Time, training.MainRider.Distance);
        if (!reverseTrialManager.CanContinueRiding) {
            // Fires on each Update call for as long as CanContinueRiding stays false and
            // ShouldUpdate stays true, so a subscriber can be called more than once.
            OnTrialExceededAction?.Invoke();
        }
    }
}
}
