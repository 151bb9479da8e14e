/*
 * Sends the login, registration and profile-setup analytics events through a shared event manager.
 * Each public method registers the context it needs: user email and Firebase id, the login
 * provider and auto-login flag, or both. Failed variants then add a failure reason, and the method
 * creates and sends an event by name. Every method catches its own exceptions and only logs them,
 * so callers can await these calls without handling errors.
 */
using System;
using System.Threading.Tasks;
using JetBrains.Annotations;
using NLog;
using Sydenor.Backend.Auth.Model;
using Sydenor.Backend.User.Model;
using PeldaRia.Analytics;
using PeldaRia.Logging;

namespace Sydenor.Backend.Auth.Analytics
{
    [UsedImplicitly]
    public class LoginAnalyticsEventManager : ILoginAnalyticsEventManager
    {
        private static readonly ILogger Log = SydenorLogger.GetLogger();

        private readonly IAnalyticEventManager analyticEventManager;

        public LoginAnalyticsEventManager(IAnalyticEventManager analyticEventManager)
        {
            this.analyticEventManager = analyticEventManager;
        }

        /// <summary>
        /// Success registers both user and login contexts, whereas the failure path only has the
        /// auth type and a reason.
        /// </summary>
        public async Task SendLoginSucceededAsync(AuthType authType, IUserProfile userData)
        {
            try
            {
                // User and login contexts are registered on the manager before the event is
                // created and sent.
                CreateUserContext(userData);
                CreateLoginContext(authType);
                await SendEventAsync("login");
            }
            catch (Exception e)
            {
                Log.Warn(e, "Send event: {Event} has failed", "login");
            }
        }

        public async Task SendLoginFailedAsync(AuthType authType, string reason)
        {
            try
            {
                CreateLoginContext(authType);
                // The failure reason is registered under the same name as the event sent next, so
                // the two strings must stay in step.
                analyticEventManager.RegisterEventFailedContext("login_failed", reason);
                await SendEventAsync("login_failed");
            }
            catch (Exception e)
            {
                Log.Warn(e, "Send event: {Event} has failed", "login_failed");
            }
        }

        public async Task SendSignUpSucceededAsync(AuthType authType)
        {
            try
            {
                CreateLoginContext(authType);
                await SendEventAsync("registration");
            }
            catch (Exception e)
            {
                Log.Warn(e, "Send event: {Event} has failed", "registration");
            }
        }

        public async Task SendSignUpFailedAsync(AuthType authType, string reason)
        {
            try
            {
                CreateLoginContext(authType);
                analyticEventManager.RegisterEventFailedContext("registration_failed", reason);
                await SendEventAsync("registration_failed");
            }
            catch (Exception e)
            {
                Log.Warn(e, "Send event: {Event} has failed", "registration_failed");
            }
        }
        
        /// <summary>
        /// Registers neither user nor login data before sending.
        /// </summary>
        public async Task SendSignUpScreenViewed()
        {
            try
            {
                await SendEventAsync("registration_form_viewed");
            }
            catch (Exception e)
            {
                Log.Warn(e, "Send event: {Event} has failed", "registration_form_viewed");
            }
        }        

        public async Task SendUserProfileSetSucceededAsync(IUserProfile userData)
        {
            try
            {
                // A null profile makes the context builder throw; the catch below logs it and the
                // event is not sent.
                CreateUserContext(userData);
                await SendEventAsync("user_profile_set");
            }
            catch (Exception e)
            {
                Log.Warn(e, "Send event: {Event} has failed", "user_profile_set");
            }
        }

        public async Task SendUserProfileSetFailedAsync(IUserProfile userData, string reason)
        {
            try
            {
                CreateUserContext(userData);
                analyticEventManager.RegisterEventFailedContext("user_profile_set_failed", reason);
                await SendEventAsync("user_profile_set_failed");
            }
            catch (Exception e)
            {
                Log.Warn(e, "Send event: {Event} has failed", "user_profile_set_failed");
            }
        }

        private void CreateUserContext(IUserProfile userData)
        {
            analyticEventManager.CreateContextDataCollector<UserAnalyticsContextCollector>()
                                .WithEmail(userData.Email)
                                .WithFirebaseUID(userData.FirebaseUid)
                                .Register();
        }

        private void CreateLoginContext(AuthType authType)
        {
            // Email-and-password logins report "email" as the provider and all others an empty
            // string. Auto-login is true only for the UserId auth type.
            analyticEventManager.CreateContextDataCollector<AuthenticationAnalyticsContextCollector>()
                                .WithProvider(authType.ToAnalyticValue())
                                .WithAutoLogin(authType == AuthType.UserId)
                                .Register();
        }

        /// <summary>
        /// No parameters are set on the collector before sending; the event name is all this method
        /// supplies.
        /// </summary>
        private async Task SendEventAsync(string eventName)
        {
            await analyticEventManager.CreateEventDataCollector(eventName).SendAsync();
        }
    }
}
