/*
 * Builds QR dialog view models for fixed destinations. Each one pairs a localized title with a
 * message that shows a readable address, and it encodes a full address. Most methods take the URL
 * provider. An auth URL value is turned into a public URL with ToPublic, and GetUrl resolves the
 * full address to encode. GetPrettyUrl gives the shorter form used in the message text. A few
 * methods use a constant address or a URL from the caller, and there the text and the encoded
 * address are the same string.
 */
using System;
using Sydenor.Backend.Http.UrlProvider;
using Sydenor.Backend.Http.UrlProvider.AccountPortal;
using Sydenor.Backend.Http.UrlProvider.RidersPortal;
using Sydenor.Backend.Translation;

namespace Sydenor.UI.Common.Dialog.QR
{
    public static class QRDialogViewModelFactory
    {
        /// <summary>
        /// The same constant appears in the message and as the encoded URL, so the two must change
        /// together.
        /// </summary>
        public static QRDialogViewModel CreateCompanionApp()
        {
            return new QRDialogViewModel(I18n.Get("ConnectCompanionInfoDialogTitle"),
                                         I18n.Get("QRDialogMessage", "https://links.example/companion-app"),
                                         "https://links.example/companion-app");
        }

        public static QRDialogViewModel CreateConnectedApps(SydenorUrlProvider urlProvider)
        {
            // GetUrl runs before GetPrettyUrl, so a null provider fails with an
            // ArgumentNullException rather than a null dereference on the second call.
            string url = GetUrl(urlProvider, RidersPortalAuthUrl.ConnectedApps.ToPublic());
            string prettyUrl = urlProvider.GetPrettyUrl(RidersPortalAuthUrl.ConnectedApps);
            return new QRDialogViewModel(I18n.Get("ConnectStravaInfoDialogTitle"),
                I18n.Get("QRDialogMessage", prettyUrl), url);
        }

        public static QRDialogViewModel CreateSubscription(SydenorUrlProvider urlProvider)
        {
            string url = GetUrl(urlProvider, AccountPortalAuthUrl.Subscription.ToPublic());
            string prettyUrl = urlProvider.GetPrettyUrl(AccountPortalAuthUrl.Subscription);
            return new QRDialogViewModel(I18n.Get("ManageSubscriptionInfoDialogTitle"),
                I18n.Get("QRDialogMessage", prettyUrl), url);
        }

        public static QRDialogViewModel CreateSignedInDevices(SydenorUrlProvider urlProvider)
        {
            string url = GetUrl(urlProvider, RidersPortalAuthUrl.SignedInDevices.ToPublic());
            string prettyUrl = urlProvider.GetPrettyUrl(RidersPortalAuthUrl.SignedInDevices);
            // The title is the exceeded-number-of-devices error text rather than a dedicated
            // dialog title.
            return new QRDialogViewModel(
                I18n.Get("SubscriptionExceededNumberOfDevicesErrorMessage"),
                I18n.Get("QRDialogMessage", prettyUrl), url);
        }

        public static QRDialogViewModel CreateRidersPortal(SydenorUrlProvider urlProvider)
        {
            string url = GetUrl(urlProvider, RidersPortalAuthUrl.Home.ToPublic());
            string prettyUrl = urlProvider.GetPrettyUrl(RidersPortalAuthUrl.Home);
            return new QRDialogViewModel(I18n.Get("RidersPortalQRDialogTitle"),
                I18n.Get("QRDialogMessage", prettyUrl), url);
        }

        public static QRDialogViewModel CreateWorkoutCreator(SydenorUrlProvider urlProvider)
        {
            string url = GetUrl(urlProvider, RidersPortalAuthUrl.WorkoutCreate.ToPublic());
            string prettyUrl = urlProvider.GetPrettyUrl(RidersPortalAuthUrl.WorkoutCreate);
            // Uses the same title key as CreateRidersPortal; only the target page differs.
            return new QRDialogViewModel(I18n.Get("RidersPortalQRDialogTitle"),
                I18n.Get("QRDialogMessage", prettyUrl), url);
        }

        public static QRDialogViewModel CreateLoyaltyProgramme(SydenorUrlProvider urlProvider)
        {
            // This destination is already a public URL, so it goes to GetUrl without a ToPublic
            // conversion.
            string url = GetUrl(urlProvider, AccountPortalPublicUrl.LoyaltyProgramme);
            string prettyUrl = urlProvider.GetPrettyUrl(AccountPortalPublicUrl.LoyaltyProgramme);
            return new QRDialogViewModel(I18n.Get("LoyaltyProgrammeQRDialogTitle"),
                                         I18n.Get("QRDialogMessage", prettyUrl), url);
        }

        public static QRDialogViewModel CreateGlobalChallengeExploreMore(SydenorUrlProvider urlProvider)
        {
            string url = GetUrl(urlProvider, RidersPortalAuthUrl.GlobalChallengeLeaderboard.ToPublic());
            string prettyUrl = urlProvider.GetPrettyUrl(RidersPortalAuthUrl.GlobalChallengeLeaderboard);
            return new QRDialogViewModel(I18n.Get("GlobalChallengeDetailLeaderboardExploreMoreQRDialogTitle"),
                I18n.Get("QRDialogMessage", prettyUrl), url);
        }

        /// <summary>
        /// No provider is needed, because the caller's url is both shown and encoded unchanged.
        /// </summary>
        public static QRDialogViewModel CreateGlobalChallengeMoreInfo(string url)
        {
            return new QRDialogViewModel(I18n.Get("GlobalChallengeDetailMoreInfoQRDialogTitle"),
                I18n.Get("QRDialogMessage", url), url);
        }

        public static QRDialogViewModel CreateFriends(SydenorUrlProvider urlProvider)
        {
            string url = GetUrl(urlProvider, RidersPortalAuthUrl.Friends.ToPublic());
            string prettyUrl = urlProvider.GetPrettyUrl(RidersPortalAuthUrl.Friends);
            return new QRDialogViewModel(I18n.Get("ManageFriendsQRDialogTitle"),
                I18n.Get("QRDialogMessage", prettyUrl), url);
        }

        public static QRDialogViewModel CreateTermsOfUse()
        {
            return new QRDialogViewModel(I18n.Get("TermsOfUseLinkTitle"),
                I18n.Get("QRDialogMessage", "https://links.example/terms-of-use"), "https://links.example/terms-of-use");
        }

        /// <summary>
        /// Generic form for any link. A null url or title makes the view model constructor throw.
        /// </summary>
        public static QRDialogViewModel CreateFromStringUrl(string url, string title)
        {
            return new QRDialogViewModel(title, I18n.Get("QRDialogMessage", url), url);
        }

        /// <summary>
        /// Resolves the public URL to its string form. The null check gives a clear exception
        /// before GetPublicUrl is called.
        /// </summary>
        private static string GetUrl(SydenorUrlProvider urlProvider, SydenorPublicUrl publicUrl)
        {
            if (urlProvider == null)
                throw new ArgumentNullException(nameof(urlProvider));
            
            return urlProvider.GetPublicUrl(publicUrl).ToString();
        }
    }
}
