/*
 * Two analytics context collectors that write sign-in data through the DataCollector supplied by
 * the base class. The user context sets the email and Firebase uid, and the authentication context
 * sets the provider and the auto-login flag. Each With method writes one parameter under a key
 * from BaseAnalyticsConstants and returns the same collector, so calls chain. Only the
 * authentication context narrows which events it applies to.
 */
using JetBrains.Annotations;
using PeldaRia.Analytics;
using PeldaRia.Analytics.Common;

namespace Sydenor.Backend.Auth.Analytics
{
    /// <summary>
    /// Identifies the logged-in user; sent with every event.
    /// </summary>
    [UsedImplicitly]
    public class UserAnalyticsContextCollector : BaseGenericAnalyticsContextDataCollector
    {
        /// <summary>
        /// The user context sets no apply-for names here, unlike the authentication context below.
        /// </summary>
        public override string ContextName => BaseAnalyticsConstants.BaseContext.UserContextName;

        public UserAnalyticsContextCollector WithEmail(string email)
        {
            DataCollector.WithParameterValue(BaseAnalyticsConstants.UserContext.EmailParamName, email);
            return this;
        }

        public UserAnalyticsContextCollector WithFirebaseUID(string firebaseUid)
        {
            DataCollector.WithParameterValue(BaseAnalyticsConstants.UserContext.FirebaseUIDParamName, firebaseUid);
            return this;
        }
    }

    /// <summary>
    /// How the user signed in; sent with the login, failed login and registration events.
    /// </summary>
    [UsedImplicitly]
    public class AuthenticationAnalyticsContextCollector : BaseGenericAnalyticsContextDataCollector
    {
        public override string ContextName => BaseAnalyticsConstants.BaseContext.LoginContextName;

        /// <summary>
        /// Calls base.Init before touching DataCollector, then names the three events this context
        /// applies to.
        /// </summary>
        public override void Init(IAnalyticContextDataCollector contextDataCollector)
        {
            base.Init(contextDataCollector);
            DataCollector
                .WithApplyFor("login")
                .WithApplyFor("login_failed")
                .WithApplyFor("registration");
        }

        public AuthenticationAnalyticsContextCollector WithProvider(string provider)
        {
            // Provider is passed through as a string, exactly as the caller gives it.
            DataCollector.WithParameterValue(BaseAnalyticsConstants.AuthContextParam.ProviderParamName, provider);
            return this;
        }

        public AuthenticationAnalyticsContextCollector WithAutoLogin(bool autoLogin)
        {
            // The flag is passed as a bool value, not turned into a string.
            DataCollector.WithParameterValue(BaseAnalyticsConstants.AuthContextParam.AutoLoginParamName, autoLogin);
            return this;
        }
    }
}
