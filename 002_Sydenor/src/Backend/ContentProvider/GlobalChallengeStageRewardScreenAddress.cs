/*
 * Address of a global challenge stage reward view, built from the stage's view model.
 */
using Sydenor.Backend.GlobalChallenge.Model;

namespace Sydenor.Backend.ContentProvider
{
    public class GlobalChallengeStageRewardScreenAddress : BaseScreenAddress
    {
        public const string StageIdParamName = "stage-id";
        public const string FinalParamName   = "is-final";
        
        public GlobalChallengeStageViewModel ViewModel { get; }

        /// <summary>
        /// Only the stage index and the final-stage flag become address parameters, and the whole
        /// model is kept in ViewModel; a null model throws before the base constructor runs.
        /// </summary>
        public GlobalChallengeStageRewardScreenAddress(GlobalChallengeStageViewModel viewModel) : base(
            ScreenType.GlobalChallengeStageRewardView, 
            AddressParameters.Builder()
                .Add(StageIdParamName, viewModel.StageIndex)
                .Add(FinalParamName, viewModel.IsFinalStage)
                .Build())
        {
            ViewModel = viewModel;
        }
    }
}
