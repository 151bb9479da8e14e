/*
 * Base class for goal control components. On Awake it gets the analytics, deep-link and event
 * aggregator services from the IoC container and subscribes itself to the aggregator. Subclasses
 * supply the view, the reload and the claim message. The base class reports claim and
 * call-to-action interactions against that view.
 */
using System;
using System.Threading.Tasks;
using Caliburn.Micro;
using Sydenor.Backend.Http.DeepLink;
using Sydenor.UI.Common.Dialog.GoalReward;
using Sydenor.UI.Sys.RemoteAnalytics;
using PeldaRia.UI;
using PeldaRia.UI.Controller;

namespace Sydenor.UI.Quest.Content.ControlComponents
{
    public abstract class GoalsControlComponent : MonoBehaviourWithLog, IGoalControlComponent
    {
        protected IEventAggregator messenger;
        protected IUiAnalyticsManager uiAnalyticsManager;
        
        private DeepLinkProcessor deepLinkProcessor;

        private GoalRewardView rewardView;

        public abstract void ReloadGoals();

        public abstract void PublishClaimMessage();

        protected abstract UIView GetView();

        public virtual void Awake()
        {
            uiAnalyticsManager = IoC.Get<IUiAnalyticsManager>();
            deepLinkProcessor = IoC.Get<DeepLinkProcessor>();
            messenger = IoC.Get<IEventAggregator>();
            // Subclasses that implement IHandle receive their messages through this subscription.
            // Awake must run before any claim or CTA call, because this is the only place the
            // fields are set.
            messenger.Subscribe(this);
        }

        public virtual Task<bool> ClaimGoal(string goalId)
        {
            // Only reports the claim to analytics and always returns true. Subclasses await this
            // before doing the real claim.
            uiAnalyticsManager.SendInteraction(GetView(), $"{goalId}/claim");
            return Task.FromResult(true);
        }

        public void InvokeGoalCta(string deepLinkUrl, string goalId)
        {
            uiAnalyticsManager.SendInteraction(GetView(), $"{goalId}/invoke");
            // The URL must be a valid absolute URI string, because the Uri constructor throws
            // otherwise.
            deepLinkProcessor.ProcessDeepLink(new Uri(deepLinkUrl));
        }
    }
}
