/*
 * Feeds analytics its user, session and context state: register or drop the user and named
 * contexts, report backgrounding, start or stop checking, and update the subscription type.
 */
using PeldaRia.Analytics.Model;

namespace PeldaRia.Analytics
{
    public interface IAnalyticDataRegistration
    {
        void RegisterUser(SubjectSetupData subject);
        void UnregisterUser();
        void UserSessionActivityChanged(bool appOnBackground);

        void RegisterContext(AnalyticContext context);
        void UnregisterContext(string contextName);

        void StartChecking();
        void StopChecking();
        void UpdateUserProperties(AnalyticsSubscriptionType subscription);
    }
}
