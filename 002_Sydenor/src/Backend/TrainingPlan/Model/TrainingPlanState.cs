/*
 * Training plan state; NotRegistered is zero, so it is the default value.
 */
namespace Sydenor.Backend.TrainingPlan.Model
{
    public enum TrainingPlanState
    {
        NotRegistered,
        InProgress,
        Completed
    }
}
