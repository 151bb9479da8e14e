/*
 * Maps a content container to the view that displays it, choosing the view type from the
 * container's runtime type and creating it under the given parent. Generic detail-page containers
 * are told apart by their view-model type argument, so one container class can yield different
 * views. Unmatched types throw, naming the type and the address.
 */
using System;
using Sydenor.UI.Achievement.Content;
using Sydenor.UI.Challenge.Content;
using Sydenor.UI.Common.Content.Layouts;
using Sydenor.UI.Common.Content.SwimLane;
using Sydenor.UI.Friend.Content;
using Sydenor.UI.GlobalChallenge.Content;
using Sydenor.UI.LongTermChallenge.Content;
using Sydenor.UI.Quest.Content;
using PeldaRia.UI;
using Sydenor.Backend.ContentProvider.Container;
using Sydenor.Backend.GlobalChallenge.Content.Container;
using Sydenor.Backend.GlobalChallenge.Model;
using Sydenor.Backend.LongTermChallenge.Content.Container;
using Sydenor.Backend.LongTermChallenge.Model;
using Sydenor.Backend.TrialChallenge.Model;

namespace Sydenor.UI.Common.Content.ContainerViews
{
    public static class ContainerViewFactory
    {
        public static DataContainerView CreateContainerView(IContentContainer container, UIRect parent)
        {
            // Arms are tried top to bottom and the first match wins, so a subclass placed below a
            // base class it derives from would never be reached.
            return container switch
            {
                GridContainer => CreateContainerView<GridContainerView>(parent),
                SwimLaneContainer => CreateContainerView<SwimLaneView>(parent),

                DetailPageHeaderContainer<GlobalChallengeHeaderViewModel> => CreateContainerView<GlobalChallengeDetailHeaderView>(parent),
                DetailPageButtonsContainer<GlobalChallengeButtonsViewModel> => CreateContainerView<GlobalChallengeDetailActionButtonsView>(parent),
                GlobalChallengeProgressContainer => CreateContainerView<GlobalChallengeDetailProgressView>(parent),
                GlobalChallengeSpecialRewardContainer => CreateContainerView<GlobalChallengeSpecialRewardView>(parent),
                GlobalChallengeLeaderboardContainer => CreateContainerView<GlobalChallengeLeaderboardView>(parent),

                DetailPageHeaderContainer<TrialChallengeHeaderViewModel> => CreateContainerView<TrialChallengeDetailHeaderView>(parent),
                DetailPageButtonsContainer<TrialChallengeButtonsViewModel> => CreateContainerView<TrialChallengeDetailActionButtonsView>(parent),

                DetailPageHeaderContainer<Backend.QuestLog.Model.QuestLogViewModel> => CreateContainerView<QuestLogHeaderView>(parent),
                DetailPageDataTableContainer<Backend.QuestLog.Model.QuestLogViewModel> => CreateContainerView<QuestLogView>(parent),

                DetailPageHeaderContainer<Backend.WeeklyGoal.Model.WeeklyGoalsHeaderViewModel> => CreateContainerView<WeeklyGoalsHeaderView>(parent),
                DetailPageDataTableContainer<Backend.WeeklyGoal.Model.WeeklyGoalsTableViewModel> => CreateContainerView<WeeklyGoalsTableView>(parent),

                DetailPageHeaderContainer<Backend.Friend.Model.FriendsHeaderViewModel> => CreateContainerView<FriendsHeaderView>(parent),
                Backend.Friend.Content.Container.NoFriendsContainer => CreateContainerView<NoFriendsContainerView>(parent),

                DetailPageHeaderContainer<Backend.Achievement.Model.AchievementsScreenHeaderViewModel> => CreateContainerView<AchievementsScreenHeaderView>(parent),
                DetailPageHeaderContainer<Backend.Achievement.Model.AchievementHeaderViewModel> => CreateContainerView<AchievementDetailHeaderView>(parent),

                DetailPageHeaderContainer<LongTermChallengeViewModel> => CreateContainerView<LongTermChallengeDetailHeaderView>(parent),
                DetailPageButtonsContainer<LongTermChallengeViewModel> => CreateContainerView<LongTermChallengeDetailActionButtonsView>(parent),
                LongTermChallengeMapContainer => CreateContainerView<LongTermChallengeDetailMapView>(parent),
                LongTermChallengeProgressContainer => CreateContainerView<LongTermChallengeDetailProgressView>(parent),
                LongTermChallengeUpgradeContainer => CreateContainerView<LongTermChallengeDetailUpgradeView>(parent),

                _ => throw new ArgumentOutOfRangeException(nameof(container), "DataContainerView for container type '" + container.GetType().Name + "' is not implemented." +
                                                                               $" [Address: {container.Address}]"),
            };
        }

        private static V CreateContainerView<V>(UIRect parent) where V : DataContainerView
        {
            // Creates the view through UIRect.Create with the parent's transform; the constraint
            // keeps every result assignable to DataContainerView.
            return UIRect.Create<V>(parent.transform);
        }
    }
}
