/*
 * Gives the riders portal's address and a fixed set of its page links. RidersPortalUrlComposer
 * passes the request manager and token provider to OneTimeCodeUrlComposer and takes all of its
 * link-composing behaviour from there. It only says which portal it serves and where that portal
 * lives. RidersPortalAuthUrl builds each page once, as a static field that pairs the riders portal
 * with a path. Paths that contain {0} or {1} hold numbered placeholders.
 */
using System;
using Sydenor.Backend.Auth.AuthService;
using Sydenor.Backend.Http.RequestManager;
using Sydenor.Backend.Settings;

namespace Sydenor.Backend.Http.UrlProvider.RidersPortal
{
    public class RidersPortalUrlComposer : OneTimeCodeUrlComposer
    {
        public RidersPortalUrlComposer(IHttpRequestManager requestManager, IOAuthTokenProvider tokenProvider) : base(requestManager, tokenProvider)
        {
        }

        public override SydenorPortal Portal => SydenorPortal.RidersPortal;

        /// <summary>
        /// A new Uri is built from AppConfig on every read, so a changed setting is picked up; a
        /// malformed setting makes the read throw UriFormatException.
        /// </summary>
        public override Uri BaseUri => new Uri(AppConfig.RidersPortalUrl);
    }

    public static class RidersPortalAuthUrl
    {
        /// <summary>
        /// Fixing the portal here ties every field below to the riders portal, so only the paths
        /// differ.
        /// </summary>
        private static SydenorAuthUrl Page(string path) => new SydenorAuthUrl(SydenorPortal.RidersPortal, path);

        public static readonly SydenorAuthUrl Home = Page("/");
        public static readonly SydenorAuthUrl MyActivities = Page("/activities");
        public static readonly SydenorAuthUrl ActivityDetail = Page("/activities/{0}");
        public static readonly SydenorAuthUrl MyCareer = Page("/career");
        public static readonly SydenorAuthUrl ChallengeDetail = Page("/challenges/{0}");
        public static readonly SydenorAuthUrl GlobalChallengeLeaderboard = Page("/global-challenge/leaderboard");
        public static readonly SydenorAuthUrl EventCreate = Page("/events/create");
        public static readonly SydenorAuthUrl EventLeaderboard = Page("/events/{0}/leaderboard");
        /// <summary>
        /// Two placeholders: {0} sits in the route position and {1} in the segment position.
        /// </summary>
        public static readonly SydenorAuthUrl SegmentLeaderboard = Page("/routes/{0}/segments/{1}/leaderboard");
        public static readonly SydenorAuthUrl WorkoutCreate = Page("/workouts/create");
        public static readonly SydenorAuthUrl Friends = Page("/friends");
        public static readonly SydenorAuthUrl ConnectedApps = Page("/settings/connected-apps");
        public static readonly SydenorAuthUrl SignedInDevices = Page("/settings/devices");
        public static readonly SydenorAuthUrl UserSettings = Page("/settings");
        public static readonly SydenorAuthUrl ZonesSettings = Page("/settings/zones");
    }
}
