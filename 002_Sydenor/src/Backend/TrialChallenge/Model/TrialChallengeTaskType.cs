/*
 * Task kinds in a trial challenge: ride a route, do a workout, or ride a time trial.
 */
namespace Sydenor.Backend.TrialChallenge.Model
{
    public enum TrialChallengeTaskType
    {
        RideRoute,
        DoWorkout,
        RideTimeTrial
    }
}
