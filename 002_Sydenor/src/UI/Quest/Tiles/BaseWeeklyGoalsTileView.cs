/*
 * Picks the weekly goals tile's background from the goal state and points the tile's detail page
 * at the weekly goals screen. A claimable goal or reward wins first. Next comes every goal being
 * completed, and otherwise the remaining-tasks image is shown.
 */
using Sydenor.Backend.Utils;
using System;
using System.Linq;
using Sydenor.Backend.WeeklyGoal.Content;
using Sydenor.Backend.WeeklyGoal.Model;
using Sydenor.UI.Common.Tiles;
using Sydenor.Utils;
using UnityEngine;

namespace Sydenor.UI.Quest.Tiles
{
    public abstract class BaseWeeklyGoalsTileView : AdvancedTileView, ISettableTile<WeeklyGoalsTileContainer>
    {
        /// <summary>
        /// Typed view of the base Data. The getter yields null when the stored data is not a
        /// WeeklyGoalsTileContainer, because it casts with as.
        /// </summary>
        public new WeeklyGoalsTileContainer Data
        {
            get => base.Data as WeeklyGoalsTileContainer;
            set => base.Data = value;
        }
        private const string CollectRewardImage = "Images/Design3/WeeklyGoals/collectRewardBackground";
        private const string AllTasksDoneImage = "Images/Design3/WeeklyGoals/allDoneBackground";
        private const string TasksRemainingImage = "Images/Design3/WeeklyGoals/tasksToDoBackground";
        
        public virtual void Set(WeeklyGoalsTileContainer dataContainer, global::PeldaRia.Utils.Units.UnitSystem unitSystem)
        {
            SetDetailPageAddress(new WeeklyGoalsDetailScreenAddress());
            var goals = dataContainer.Data.Data;
            var rewardClaimable = dataContainer.Data.RewardClaimable;
            // Claimability outranks completion, so a week with every goal done but the reward
            // unclaimed still shows the collect background.
            var hasAnyClaimableGoal = goals.Any(g => g.IsClaimable) || rewardClaimable;
            // A goal counts as done when CompletedAt is later than DateTime.MinValue. TrueForAll
            // returns true for an empty list, so no goals at all selects the done background
            // unless something is claimable.
            var allDone = goals.TrueForAll(g => g.CompletedAt > DateTime.MinValue) ? true : false;

            if(hasAnyClaimableGoal)
                backgroundImage.Texture = Resources.Load<Texture>(CollectRewardImage);
            else if(allDone)
                backgroundImage.Texture = Resources.Load<Texture>(AllTasksDoneImage);
            else
                backgroundImage.Texture = Resources.Load<Texture>(TasksRemainingImage);
        }
    }
}
