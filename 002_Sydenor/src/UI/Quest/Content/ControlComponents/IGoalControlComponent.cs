/*
 * Goal actions: reload goals, run a goal's deep-link call to action, claim a goal asynchronously
 * with a bool result, and publish a claim message.
 */
using System.Threading.Tasks;

namespace Sydenor.UI.Quest.Content.ControlComponents
{
    public interface IGoalControlComponent
    {
        void ReloadGoals();
        void InvokeGoalCta(string deepLinkUrl, string goalId);
        Task<bool> ClaimGoal(string goalId);
        void PublishClaimMessage();
    }
}
