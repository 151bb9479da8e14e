/*
 * Unspecified is 0, the value of an unset field, and the other training types follow from 1 in
 * declared order.
 */
namespace Sydenor.Backend.Activity.Model
{
    public enum ActivityTrainingType
    {
        Unspecified = 0,
        Route,
        RouteTimeTrial,
        FreeRide,
        Workout,
        WorkoutErg,
        WorkoutFtpTest,
        FreeWorkout,
        PowerControlWorkout,
        SlopeControlWorkout,
        TrainingPlanTraining,
        TrainingPlanTest,
        GroupRide,
        Race,
        Tutorial,
        CreatorPreview
    }
}
