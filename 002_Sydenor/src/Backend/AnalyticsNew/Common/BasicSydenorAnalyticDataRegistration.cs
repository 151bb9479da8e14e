/*
 * Forwards app events to the analytics library's user registration. User sign-in and sign-out, app
 * background changes and event aggregator messages all go to one IAnalyticDataRegistration. A
 * refreshed user is registered again, a subscription update becomes a subscription tier on the
 * user properties, and training state changes pause or resume the library's checking.
 */
using JetBrains.Annotations;
using Caliburn.Micro;
using Sydenor.Backend.Training;
using Sydenor.Backend.Training.Message;
using Sydenor.Backend.User;
using Sydenor.Backend.User.Model;
using Sydenor.Backend.User.Subscription;
using Sydenor.Backend.User.Subscription.Model;
using PeldaRia.Analytics;
using PeldaRia.Analytics.Model;

namespace Sydenor.Backend.AnalyticsNew.Common
{
    [UsedImplicitly]
    public class BasicSydenorAnalyticDataRegistration : EventAggregatorSubscriber, ISydenorAnalyticDataRegistration,
                                                      IHandle<UserSubscriptionUpdatedMessage>,
                                                      IHandle<UserRefreshedMessage>,
                                                      IHandle<TrainingStateChangedMessage>
    {
        private readonly IAnalyticDataRegistration analyticDataRegistration;

        public BasicSydenorAnalyticDataRegistration(IAnalyticDataRegistration analyticDataRegistration)
            : base(null, true)
        {
            this.analyticDataRegistration = analyticDataRegistration;
        }

        /// <summary>
        /// Only the Firebase id and language code are passed on; no other profile fields are
        /// registered.
        /// </summary>
        public void RegisterUser(IUserProfile user)
        {
            analyticDataRegistration.RegisterUser(new SubjectSetupData
            {
                FirebaseUid = user.FirebaseUid,
                LanguageCode = user.LanguageCode,
            });
        }

        public void UnregisterUser()
        {
            analyticDataRegistration.UnregisterUser();
        }

        public void UserSessionActivityChanged(bool appOnBackground)
        {
            analyticDataRegistration.UserSessionActivityChanged(appOnBackground);
        }

        public void Handle(UserSubscriptionUpdatedMessage message)
        {
            UpdateSubscription(message?.CurrentUserSubscription);
        }

        public void Handle(UserRefreshedMessage message)
        {
            RegisterUser(message.User);
        }

        public void Handle(TrainingStateChangedMessage message)
        {
            TrainingStateChanged(message.State);
        }

        private void TrainingStateChanged(TrainingState messageState)
        {
            // Checking stops when a ride starts running and restarts once it finishes. Every other
            // training state leaves it unchanged, so a ride that never reaches Finished keeps
            // checking stopped.
            switch (messageState)
            {
                case TrainingState.Running:
                    analyticDataRegistration.StopChecking();
                    break;
                case TrainingState.Finished:
                    analyticDataRegistration.StartChecking();
                    break;
            }
        }

        /// <summary>
        /// Converts the subscription with the rules in ToAnalyticsSubscriptionType, so the reported
        /// tier follows their order of checks.
        /// </summary>
        private void UpdateSubscription(UserSubscription us)
        {
            analyticDataRegistration.UpdateUserProperties(us.ToAnalyticsSubscriptionType());
        }
    }
}
