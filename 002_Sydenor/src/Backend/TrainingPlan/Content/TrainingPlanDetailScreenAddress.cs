/*
 * Address of the training plan detail screen that carries the plan id as its only parameter. Any
 * is a parameterless address of the same screen type.
 */
using Sydenor.Backend.ContentProvider;

namespace Sydenor.Backend.TrainingPlan.Content
{
    public class TrainingPlanDetailScreenAddress : BaseScreenAddress
    {
        public const string TrainingPlanIdParamName = "training-plan-id";
        public const string TrainingPlanNoProgressParamName = "training-plan-no-progress";
        /// <summary>
        /// A typed copy of the id that is also stored in the address parameters.
        /// </summary>
        public int TrainingPlanId { get; }


        public TrainingPlanDetailScreenAddress(int trainingPlanId) : base(ScreenType.TrainingPlanDetailScreen, AddressParameters
            .Builder()
            .Add(TrainingPlanIdParamName, trainingPlanId)
            .Build())
        {
            TrainingPlanId = trainingPlanId;
        }

        public static readonly IScreenAddress Any = new BasicScreenAddress(ScreenType.TrainingPlanDetailScreen);
    }
}
