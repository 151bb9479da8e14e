namespace Sydenor.Backend.TrainingPlan.Messages
{
    /// <summary>
    /// The user joined or left a plan, or its progress changed.
    /// </summary>
    public class TrainingPlanUpdatedMessage
    {
        public TrainingPlanUpdatedMessage(int trainingPlanId)
        {
            TrainingPlanId = trainingPlanId;
        }

        public int TrainingPlanId { get; }
    }
}
