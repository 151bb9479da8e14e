/*
 * Builds UserDeepLinkManager instances with their full set of message resolvers. Long-lived
 * services come in through the constructor, while the command dispatcher is supplied on each
 * Create call. Each Create builds fresh resolver instances, wraps them in a UserDeepLinkResolver
 * and passes that to a new manager, which subscribes itself to the messenger.
 */
using System;
using Caliburn.Micro;
using Sydenor.Backend.Challenge;
using Sydenor.Backend.Event;
using Sydenor.Backend.Friend;
using Sydenor.Backend.Http.DeepLink;
using Sydenor.Backend.Http.UrlProvider;
using Sydenor.Backend.PlatformSpecific;
using Sydenor.Backend.Sys.AppCommand;
using Sydenor.UI.Achievement.Deeplink;
using Sydenor.UI.Event.Deeplink;
using Sydenor.UI.Event.Invitation.Deeplink;
using Sydenor.UI.Friend.DeepLink;
using Sydenor.UI.Friend.Request.Deeplink;
using Sydenor.UI.GlobalChallenge.Deeplink;
using Sydenor.UI.LongTermChallenge.Deeplink;
using Sydenor.UI.Route.DeepLink;
using Sydenor.UI.Sys.UserDeepLink.MessageResolvers;
using Sydenor.UI.Update.New;
using Sydenor.UI.UserProfile.Deeplink;
using Sydenor.UI.Video.DeepLink;
using Sydenor.UI.Workout.Deeplink;

namespace Sydenor.UI.Sys.UserDeepLink
{
    public class UserDeepLinkManagerFactory
    {
        /// <summary>
        /// These services are shared by every manager this factory creates; each one is checked for
        /// null once, here.
        /// </summary>
        private readonly IEventAggregator messenger;
        private readonly IEventManager eventManager;
        private readonly IChallengeManager challengeManager;
        private readonly DeepLinkProcessor deepLinkProcessor;
        private readonly PlatformMethods platformMethods;
        private readonly SydenorUrlProvider sydenorUrlProvider;
        private readonly IFriendManager friendManager;

        /// <summary>
        /// All seven dependencies are mandatory, since at least one resolver or the manager uses
        /// each of them.
        /// </summary>
        public UserDeepLinkManagerFactory(IEventAggregator messenger, IEventManager eventManager, IChallengeManager challengeManager, DeepLinkProcessor deepLinkProcessor, PlatformMethods platformMethods, SydenorUrlProvider sydenorUrlProvider, IFriendManager friendManager)
        {
            this.messenger = messenger ?? throw new ArgumentNullException(nameof(messenger));
            this.eventManager = eventManager ?? throw new ArgumentNullException(nameof(eventManager));
            this.challengeManager = challengeManager ?? throw new ArgumentNullException(nameof(challengeManager));
            this.deepLinkProcessor = deepLinkProcessor ?? throw new ArgumentNullException(nameof(deepLinkProcessor));
            this.platformMethods = platformMethods ?? throw new ArgumentNullException(nameof(platformMethods));
            this.sydenorUrlProvider = sydenorUrlProvider ?? throw new ArgumentNullException(nameof(sydenorUrlProvider));
            this.friendManager = friendManager ?? throw new ArgumentNullException(nameof(friendManager));
        }

        /// <summary>
        /// Each call returns a manager that is already subscribed, so calling this twice without
        /// disposing the first result leaves two managers handling every deep-link message.
        /// </summary>
        public UserDeepLinkManager Create(IAppCommandDispatcher appCommandDispatcher)
        {
            return new UserDeepLinkManager(CreateResolver(appCommandDispatcher), messenger, deepLinkProcessor, platformMethods);
        }

        /// <summary>
        /// Every resolver declares the message type it handles, and UserDeepLinkResolver keys them
        /// by that type. Adding a second resolver for a type already in this list makes the
        /// UserDeepLinkResolver constructor throw, so Create fails. A message type missing from the
        /// list is only logged when it arrives. Because lookup goes through a dictionary, the order
        /// of entries has no effect on which resolver runs.
        /// </summary>
        private UserDeepLinkResolver CreateResolver(IAppCommandDispatcher appCommandDispatcher)
        {
            var resolvers = new System.Collections.Generic.List<IDeeplinkMessageResolver>
            {
                new StartRoutePreviewResolver(appCommandDispatcher),
                new BuySubscriptionResolver(appCommandDispatcher),
                new ShowEventDetailResolver(eventManager),
                new ShowGarageResolver(),
                new ShowTrainingPlanResolver(),
                new ShowWorkoutsResolver(),
                new StartRouteResolver(appCommandDispatcher),
                new StartWorkoutResolver(appCommandDispatcher),
                new RegisterToChallengeResolver(challengeManager),
                new ShowDashboardResolver(),
                new ShowChallengesResolver(),
                new ShowChallengeDetailResolver(),
                new ShowProfileResolver(),
                new ShowCareerResolver(),
                new ShowAchievementsResolver(),
                new ShowAchievementDetailResolver(),
                new ShowVisitedCountriesResolver(),

                new ShowRouteResolver(),
                new ShowRoutesResolver(),
                
                new ConnectStravaResolver(sydenorUrlProvider),
                new ConnectCompanionResolver(),

                new ShowSearchResolver(),
                new ShowWeeklyGoalsResolver(),
                new ShowWorkoutDetailResolver(),
                new ShowQuestLogResolver(),
                new ShowAboutAppResolver(),
                
                new ShowLoyaltyProgrammeResolver(appCommandDispatcher),
                new ShowWorkoutCollectionResolver(),
                new ShowRouteCollectionResolver(),
                
                new ShowFriendsResolver(),
                new TeleportToFriendResolver(appCommandDispatcher, friendManager),
                new AcceptEventInvitationResolver(eventManager),
                new RejectEventInvitationResolver(eventManager),
                new AcceptFriendRequestResolver(friendManager),
                new RejectFriendRequestResolver(friendManager),
                new ShowGlobalChallengeDetailResolver(),
                new ShowPowerControlWorkoutResolver(),
                new ShowSlopeControlWorkoutResolver(),
                new ShowUserStatisticsResolver(),
                new ShowVideoResolver(),
                new ShowWebsiteResolver(),
                new ShowLongTermChallengeDetailResolver(),
                new ShowRouteSegmentsTrophiesResolver(),
                new GoToAddressResolver(),
                new UploadWorkoutResolver()
            };

            // Duplicate message types are detected inside this constructor, not while the list is
            // built.
            return new UserDeepLinkResolver(resolvers);
        }
    }
}
