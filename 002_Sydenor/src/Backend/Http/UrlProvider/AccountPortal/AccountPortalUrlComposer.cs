/*
 * Points the one-time-code URL composer at the account portal and lists the page paths on it.
 * AccountPortalUrlComposer passes the request manager and token provider to its base and supplies
 * the portal and its base address. The two static classes hold paths relative to that address,
 * built as SydenorAuthUrl or SydenorPublicUrl values for the same portal.
 */
using System;
using Sydenor.Backend.Auth.AuthService;
using Sydenor.Backend.Http.RequestManager;
using Sydenor.Backend.Settings;

namespace Sydenor.Backend.Http.UrlProvider.AccountPortal
{
    public class AccountPortalUrlComposer : OneTimeCodeUrlComposer
    {
        public AccountPortalUrlComposer(IHttpRequestManager requestManager, IOAuthTokenProvider tokenProvider) : base(requestManager, tokenProvider)
        {
        }

        public override SydenorPortal Portal => SydenorPortal.AccountPortal;

        /// <summary>
        /// Read from AppConfig on each access, so a changed setting applies to the next URL built.
        /// </summary>
        public override Uri BaseUri => new Uri(AppConfig.AccountPortalUrl);
    }

    public static class AccountPortalAuthUrl
    {
        private static SydenorAuthUrl Page(string path) => new SydenorAuthUrl(SydenorPortal.AccountPortal, path);

        public static readonly SydenorAuthUrl Account = Page("/account");
        public static readonly SydenorAuthUrl Subscription = Page("/subscription");
        public static readonly SydenorAuthUrl SubscriptionChangePlan = Page("/subscription/change-plan");
        public static readonly SydenorAuthUrl PrePlans = Page("/subscription/plans");
        public static readonly SydenorAuthUrl DailyPass = Page("/subscription/daily-pass");
        public static readonly SydenorAuthUrl DeactivateAccount = Page("/account/deactivate");
    }

    public static class AccountPortalPublicUrl
    {
        private static SydenorPublicUrl Page(string path) => new SydenorPublicUrl(SydenorPortal.AccountPortal, path);

        public static readonly SydenorPublicUrl SignUp = Page("/sign-up");
        /// <summary>
        /// Carries a {0} composite-format slot as the email query value.
        /// </summary>
        public static readonly SydenorPublicUrl CreateProfile = Page("/sign-up/create-profile?email={0}");
        public static readonly SydenorPublicUrl SocialsLogin = Page("/login/social");
        public static readonly SydenorPublicUrl PasswordReset = Page("/password-reset");
        public static readonly SydenorPublicUrl LoyaltyProgramme = Page("/loyalty");
    }
}
