namespace Sydenor.Backend.TrainingPlan.Model
{
    /// <summary>
    /// What a training plan unit is; only workouts can be ridden from the plan.
    /// </summary>
    public enum TrainingPlanUnitType
    {
        Workout
    }
}
