using Sydenor.Backend.User.Model;

namespace Sydenor.Backend.AnalyticsNew
{
    /// <summary>
    /// Gives the analytics the signed-in user and whether the app is in the foreground.
    /// </summary>
    public interface ISydenorAnalyticDataRegistration
    {
        void RegisterUser(IUserProfile user);

        void UnregisterUser();

        void UserSessionActivityChanged(bool appOnBackground);
    }
}
