/*
 * Immutable view model for an achievement's header, copied field by field from a response contract
 * object in the constructor. It holds display text, type, rewards, goal value sums, image URLs and
 * state flags. Nothing is computed here, so values such as IsCompleted and IsUnlocked are kept
 * exactly as they arrive.
 */
using System;
using ArApp.Bff.Model.Content.Response.Achievement;
using ArApp.Bff.Model.Response;
using Sydenor.Backend.ContentProvider.Model;

namespace Sydenor.Backend.Achievement.Model
{
    public class AchievementHeaderViewModel : IContentData
    {
        public string Title
        {
            get;
        }

        public string Description
        {
            get;
        }

        public AchievementType Type
        {
            get;
        }

        public int CoinsForCompletion
        {
            get;
        }

        public int AchievementPointsForCompletion
        {
            get;
        }

        /// <summary>
        /// Goal sums arrive already computed. Unlike GetCurrent, nothing here caps the current sum
        /// at the total, so current can exceed total.
        /// </summary>
        public double CurrentGoalsValuesSum
        {
            get;
        }

        public double TotalGoalsValuesSum
        {
            get;
        }

        public string BadgeUrl
        {
            get;
        }

        public string RewardUrl
        {
            get;
        }
        
        public bool IsUnlocked
        {
            get;
        }

        public bool IsCompleted
        {
            get;
        }

        public bool IsOutdoor
        {
            get;
        }

        /// <summary>
        /// Throws ArgumentNullException for a null container. Every other value, including null
        /// strings, is copied without checks.
        /// </summary>
        public AchievementHeaderViewModel(AchievementHeaderViewModelContractData container)
        {
            if (container == null)
            {
                throw new ArgumentNullException(nameof(container));
            }
            
            this.Title = container.Title;
            this.Description = container.Description;
            this.Type = container.Type;
            this.CoinsForCompletion = container.CoinsForCompletion;
            this.AchievementPointsForCompletion = container.AchievementPointsForCompletion;
            this.CurrentGoalsValuesSum = container.CurrentGoalsValuesSum;
            this.TotalGoalsValuesSum = container.TotalGoalsValuesSum;
            this.BadgeUrl = container.BadgeUrl;
            this.RewardUrl = container.RewardUrl;
            this.IsUnlocked = container.IsUnlocked;
            this.IsCompleted = container.IsCompleted;
            this.IsOutdoor = container.IsOutdoor;
        }
    }
}
