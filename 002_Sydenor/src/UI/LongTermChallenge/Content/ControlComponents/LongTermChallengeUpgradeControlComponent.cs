using Sydenor.UI.Common;
using Sydenor.UI.Subscription.Command;
using PeldaRia.UI.Controller;

namespace Sydenor.UI.LongTermChallenge.Content
{
    /// <summary>
    /// The upgrade offer on the challenge page opens the subscription screen.
    /// </summary>
    public class LongTermChallengeUpgradeControlComponent : MonoBehaviourWithLog
    {
        public void Upgrade() => UIController.Instance.AppCommandDispatcher.Dispatch(new ShowSubscriptionCommand());
    }
}
