/*
 * View model base for goal tiles, holding a list of goals with one shared reward and a claimable
 * flag, together with the goal record itself. The constructor passes the recommendation id to the
 * tile base and null for its second argument.
 */
namespace Sydenor.Backend.Goal.Model
{
    public abstract class GoalsViewModel<TData, TReward> : ContentProvider.Model.BaseTileViewModel where TData : GoalData
    {
        public System.Collections.Generic.List<TData> Data { get; }
        public TReward Reward { get; }

        /// <summary>
        /// Get-only and set in the constructor; because it is virtual, a subclass can compute it
        /// instead.
        /// </summary>
        public virtual bool RewardClaimable { get; }

        protected GoalsViewModel(System.Collections.Generic.List<TData> data, TReward reward, bool rewardClaimable, string recommendationId) : base(recommendationId, null)
        {
            Data = data;
            Reward = reward;
            RewardClaimable = rewardClaimable;
        }
    }

    public class GoalData
    {
        public string Id { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public bool IsClaimable { get; set; }
    }
}
