/*
 * Turns an absolute com.sydenor URI into a typed deep link message. IsSupportedDeepLink accepts
 * only a non-null absolute URI whose scheme equals com.sydenor, and ResolveDeepLink then picks the
 * message class by the lower-cased host. The chosen message constructor re-checks scheme and host
 * and reads its own query parameters, so one call both selects and validates. Failures surface as
 * exceptions rather than a null result. DeepLinkProcessor uses IsSupportedDeepLink to decide which
 * received links to keep as pending, and ResolveDeepLink to build the message it publishes on the
 * UI thread.
 */
using System;
using Sydenor.Backend.Achievement.Deeplink;
using Sydenor.Backend.ContentProvider.Deeplink;
using Sydenor.Backend.Event.Deeplink;
using Sydenor.Backend.Event.Invitation.Deeplink;
using Sydenor.Backend.Friend.DeepLink;
using Sydenor.Backend.Friend.Request.Deeplink;
using Sydenor.Backend.GlobalChallenge.DeepLink;
using Sydenor.Backend.Http.DeepLink.Messages;
using Sydenor.Backend.LongTermChallenge.Deeplink;
using Sydenor.Backend.Route.DeepLink;
using Sydenor.Backend.Route.RouteSegments.Deeplink;
using Sydenor.Backend.Video.DeepLink;
using Sydenor.Backend.Workout.Deeplink;
using UnityEngine;

namespace Sydenor.Backend.Http.DeepLink.Resolver
{
   /// <summary>
   ///    Internal Sydenor resolver of incoming deep links
   /// </summary>
   [JetBrains.Annotations.UsedImplicitly]
   public class SydenorDeepLinkResolver : IDeepLinkResolver
   {
      /// <summary>
      ///    Expected Sydenor deep link scheme. Tells if the Sydenor is the target for the url.
      /// </summary>
      public string DeepLinkScheme => BaseSydenorDeepLinkMessage.SydenorUriScheme;


      /// <summary>
      ///    Checks whether the uri is an absolute uri with the expected deep link scheme
      /// </summary>
      /// <param name="uri">Uri</param>
      public bool IsSupportedDeepLink(Uri uri)
      {
         // Scheme comparison is ordinal and case-sensitive against SydenorUriScheme.
         return uri != null && uri.IsAbsoluteUri && uri.Scheme == DeepLinkScheme;
      }

      /// <inheritdoc />
      public IDeepLinkMessage ResolveDeepLink(Uri uri)
      {
         // Null is rejected first with ArgumentNullException, which
         // DeepLinkProcessor.ProcessDeepLink catches in its own branch, logs, and reports as
         // false.
         if (uri == null)
         {
            throw new ArgumentNullException(nameof(uri));
         }

         // A wrong scheme or a relative URI throws ArgumentException with Source set to
         // "IDeepLinkResolver". ProcessDeepLink skips logging such an exception only when the URI
         // host is exactly "FB"; otherwise it logs it.
         if (!IsSupportedDeepLink(uri))
         {
            throw new ArgumentException($"Cannot process deeplink if url is not a sydenor deeplink: {uri.OriginalString}")
            {
               Source = nameof(IDeepLinkResolver)
            };
         }

         string uriHost = uri.Host;
         // Lower-casing lets case variants of a host, such as "Show-Garage", reach the matching
         // case label.
         uriHost = uriHost.ToLower();
         // Each case label must equal the host string its message class passes to the base
         // constructor, or construction throws "Wrong Uri Host". Exceptions from a constructor,
         // such as a missing required parameter, propagate unchanged to the caller.
         switch (uriHost)
         {
            case "start-route-preview":
               return new StartRoutePreviewDeepLinkMessage(uri);
            case BuySubscriptionDeepLinkMessage.UriHostAction:
               return new BuySubscriptionDeepLinkMessage(uri);
            case "start-route":
               return new StartRouteDeepLinkMessage(uri);
            case "start-workout":
               return new StartWorkoutDeepLinkMessage(uri);
            case "show-event-detail":
               return new ShowEventDetailDeepLinkMessage(uri);
            case ExtendTrialDeepLinkMessage.UriHostAction:
               return new ExtendTrialDeepLinkMessage(uri);
            case OpenAppDeepLinkMessage.UriHostAction:
               return new OpenAppDeepLinkMessage(uri);
            case ShowTrainingPlanDeepLinkMessage.UriHostAction:
               return new ShowTrainingPlanDeepLinkMessage(uri);
            case "show-workouts":
               return new ShowWorkoutsDeepLinkMessage(uri);
            case ShowGarageDeepLinkMessage.UriHostAction:
               return new ShowGarageDeepLinkMessage(uri);
            case RegisterToChallengeDeepLinkMessage.UriHostAction:
               return new RegisterToChallengeDeepLinkMessage(uri);
            case ShowChallengesDeepLinkMessage.UriHostAction:
               return new ShowChallengesDeepLinkMessage(uri);
            case ShowChallengeDetailDeepLinkMessage.UriHostAction:
               return new ShowChallengeDetailDeepLinkMessage(uri);
            case ShowDashboardDeepLinkMessage.UriHostAction:
               return new ShowDashboardDeepLinkMessage(uri);
            case ShowProfileDeepLinkMessage.UriHostAction:
               return new ShowProfileDeepLinkMessage(uri);
            case ShowCareerDeepLinkMessage.UriHostAction:
               return new ShowCareerDeepLinkMessage(uri);
            case "show-achievements":
               return new ShowAchievementsDeepLinkMessage(uri);
            case "show-achievement-detail":
               return new ShowAchievementDetailDeepLinkMessage(uri);
            case "show-visited-countries":
               return new ShowVisitedCountriesDeeplinkMessage(uri);
            case "show-route":
               return new ShowRouteDeepLinkMessage(uri);
            case "show-routes":
               return new ShowRoutesDeepLinkMessage(uri);
            case ConnectStravaDeepLinkMessage.UriHostAction:
               return new ConnectStravaDeepLinkMessage(uri);
            case ConnectCompanionDeepLinkMessage.UriHostAction:
               return new ConnectCompanionDeepLinkMessage(uri);
            case ShowSearchDeepLinkMessage.UriHostAction:
               return new ShowSearchDeepLinkMessage(uri);
            case "show-workout-detail":
               return new ShowWorkoutDetailDeepLinkMessage(uri);
            case ShowWeeklyGoalsDeepLinkMessage.UriHostAction:
               return new ShowWeeklyGoalsDeepLinkMessage(uri);
            case ShowQuestLogDeepLinkMessage.UriHostAction:
               return new ShowQuestLogDeepLinkMessage(uri);
            case ShowAboutAppDeepLinkMessage.UriHostAction:
               return new ShowAboutAppDeepLinkMessage(uri);
            case ShowLoyaltyProgrammeDeepLinkMessage.UriHostAction:
               return new ShowLoyaltyProgrammeDeepLinkMessage(uri);
            case "show-workout-collection":
               return new ShowWorkoutCollectionDeepLinkMessage(uri);
            case "show-route-collection":
               return new ShowRouteCollectionDeepLinkMessage(uri);
            case "show-friends":
               return new ShowFriendsDeepLinkMessage(uri);
            case TeleportToFriendDeepLinkMessage.UriHostAction:
               return new TeleportToFriendDeepLinkMessage(uri);
            case "accept-event-invitation":
               return new AcceptEventInvitationDeepLinkMessage(uri);
            case "reject-event-invitation":
               return new RejectEventInvitationDeepLinkMessage(uri);
            case "accept-friend-request":
               return new AcceptFriendRequestDeepLinkMessage(uri);
            case "reject-friend-request":
               return new RejectFriendRequestDeepLinkMessage(uri);
            case "show-global-challenge":
               return new ShowGlobalChallengeDetailDeepLinkMessage(uri);
            case "show-power-control-workout":
               return new ShowPowerControlWorkoutDeepLinkMessage(uri);
            case "show-slope-control-workout":
               return new ShowSlopeControlWorkoutDeepLinkMessage(uri);
            case ShowUserStatisticsDeepLinkMessage.UriHostAction:
               return new ShowUserStatisticsDeepLinkMessage(uri);
            case "show-video":
               return new ShowVideoDeepLinkMessage(uri);
            case ShowWebsiteDeepLinkMessage.UriHostAction:
               return new ShowWebsiteDeepLinkMessage(uri);
            case "show-long-term-challenge":
               return new ShowLongTermChallengeDetailDeepLinkMessage(uri);
            case "show-route-segments-trophies":
               return new ShowRouteSegmentsTrophiesDeeplinkMessage(uri);
            case "go-to":
               return new GoToAddressDeeplinkMessage(uri);
            case "upload-workout":
               return new UploadWorkoutDeepLinkMessage(uri);
            default:
               throw new ArgumentException(
                  $"Cannot process deeplink: '{uriHost}' does not map to any of supported deep link action")
               {
                  Source = nameof(IDeepLinkResolver)
               };
         }
      }
   }
}
