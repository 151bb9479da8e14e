/*
 * Builds the addressable analytics data that identifies a view, tile or screen by a
 * slash-separated path plus a component type. The factory takes a screen address and picks an
 * identifying parameter for the known detail screens. It produces "screen/parameter", or just the
 * screen value when there is no parameter. The two small classes wrap the base data for tiles and
 * views with their component type fixed.
 */
using System;
using JetBrains.Annotations;
using Sydenor.Backend.Challenge.Content;
using Sydenor.Backend.ContentProvider;
using Sydenor.Backend.Event.Content;
using Sydenor.Backend.Route.Content;
using Sydenor.Backend.TrainingPlan.Content;
using Sydenor.Backend.TrialChallenge.Content;
using Sydenor.Backend.Workout.Content;
using PeldaRia.Analytics;
using PeldaRia.Analytics.Common;
using PeldaRia.Analytics.Model;

namespace Sydenor.Backend.AnalyticsNew.Common
{
    public class TileAddressableAnalyticsData : BasicAddressableViewAnalyticsData
    {
        /// <summary>
        /// The id is lower-cased and a null id becomes empty, so type "route" with id "AbC" gives
        /// "route/abc" and a null id gives "route/".
        /// </summary>
        public TileAddressableAnalyticsData(string dataType, string id)
            : base($"{dataType}/{id?.ToLower() ?? string.Empty}", AnalyticsComponentType.Tile)
        {
        }
    }

    public class ViewAddressableViewAnalyticsData : BasicAddressableViewAnalyticsData
    {
        public ViewAddressableViewAnalyticsData(string analyticPath) : base(analyticPath, AnalyticsComponentType.View)
        {
        }
    }

    [UsedImplicitly]
    public class ViewAnalyticDataFactory : IViewAnalyticDataFactory
    {
        public IAddressableViewAnalyticsData ScreenAnalyticsData(IScreenAddress address)
        {
            // Patterns are tested top to bottom and the first type match wins, so a more specific
            // address type must be listed before any type it derives from. Addresses of any
            // unlisted type get the bare screen value.
            return address switch
            {
                // handle dashboard tabs independently
                DashboardScreenAddress dashboardScreenAddress =>
                    CreateScreenAnalyticData(dashboardScreenAddress.ScreenType,
                                             dashboardScreenAddress.ActiveTab.ToAnalyticValue()),
                RouteDetailScreenAddress routeDetailScreenAddress =>
                    CreateScreenAnalyticData(address.ScreenType, routeDetailScreenAddress.RouteId.ToString()),
                EventDetailScreenAddress eventDetailScreenAddress =>
                    CreateScreenAnalyticData(address.ScreenType, eventDetailScreenAddress.EventId),
                ChallengeDetailScreenAddress challengeDetailScreenAddress =>
                    CreateScreenAnalyticData(address.ScreenType, challengeDetailScreenAddress.ChallengeId),
                TrialChallengeDetailScreenAddress =>
                    CreateScreenAnalyticData(address.ScreenType),
                WorkoutDetailScreenAddress workoutDetailScreenAddress =>
                    CreateScreenAnalyticData(address.ScreenType, workoutDetailScreenAddress.WorkoutId.ToString()),
                TrainingPlanDetailScreenAddress trainingPlanDetailScreenAddress =>
                    CreateScreenAnalyticData(address.ScreenType, trainingPlanDetailScreenAddress.TrainingPlanId.ToString()),
                CollectionDetailScreenAddress collectionDetailScreenAddress =>
                    CreateScreenAnalyticData(address.ScreenType, collectionDetailScreenAddress.CollectionSlug),
                FriendDetailScreenAddress friendDetailScreenAddress => CreateScreenAnalyticData(address.ScreenType, friendDetailScreenAddress.FriendFirebaseUid),
                GlobalChallengeStageRewardScreenAddress rewardScreenAddress => CreateScreenAnalyticData(address.ScreenType,
                    rewardScreenAddress.ViewModel.IsFinalStage ? "final" : rewardScreenAddress.ViewModel.StageIndex.ToString()),
                _ => CreateScreenAnalyticData(address.ScreenType)
            };
        }

        /// <summary>
        /// A null or empty parameter falls back to the parameterless overload, so an empty id never
        /// leaves a trailing slash. Otherwise a route id of 42 gives "&lt;screen value&gt;/42".
        /// </summary>
        private static IAddressableViewAnalyticsData CreateScreenAnalyticData(ScreenType screenType,
            string pathParameters)
        {
            if (string.IsNullOrEmpty(pathParameters))
            {
                return CreateScreenAnalyticData(screenType);
            }
            
            IAddressableViewAnalyticsData analyticsData = new BasicAddressableViewAnalyticsData(
                $"{screenType.ToAnalyticValue()}/{pathParameters}", AnalyticsComponentType.Screen);

            return analyticsData;
        }

        private static IAddressableViewAnalyticsData CreateScreenAnalyticData(ScreenType screenType)
        {
            IAddressableViewAnalyticsData analyticsData = new BasicAddressableViewAnalyticsData(
                  screenType.ToAnalyticValue(), AnalyticsComponentType.Screen);
            
            return analyticsData;
        }
    }
}
