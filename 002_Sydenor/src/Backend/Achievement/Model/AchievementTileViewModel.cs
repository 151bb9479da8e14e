/*
 * Immutable tile view model for one achievement, filled from a response contract object in the
 * constructor and tagged with analytics data. AchievementTileContainer builds each tile's address
 * from its Id.
 */
using System;
using ArApp.Bff.Model.Content.Response.Achievement;
using ArApp.Bff.Model.Response;
using Sydenor.Backend.AnalyticsNew.Common;
using Sydenor.Backend.ContentProvider;
using Sydenor.Backend.ContentProvider.Model;
using PeldaRia.Analytics;

namespace Sydenor.Backend.Achievement.Model
{
    public class AchievementTileViewModel : BaseTileViewModel
    {
        public string Id
        {
            get;
        }

        public string Title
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
        
        public override IAddressableViewAnalyticsData Analytics
        {
            get;
        }

        /// <summary>
        /// Passes an empty string and null to the base constructor. A null container throws
        /// ArgumentNullException before any property is set.
        /// </summary>
        public AchievementTileViewModel(AchievementTileViewModelContractData container) : base(string.Empty, null)
        {
            if (container == null)
            {
                throw new ArgumentNullException(nameof(container));
            }

            this.Id = container.Id;
            this.Title = container.Title;
            this.Type = container.Type;
            this.CoinsForCompletion = container.CoinsForCompletion;
            this.AchievementPointsForCompletion = container.AchievementPointsForCompletion;
            // Goal sums arrive already computed from the contract, and nothing here checks one
            // against the other.
            this.CurrentGoalsValuesSum = container.CurrentGoalsValuesSum;
            this.TotalGoalsValuesSum = container.TotalGoalsValuesSum;
            this.BadgeUrl = container.BadgeUrl;
            this.RewardUrl = container.RewardUrl;
            this.IsUnlocked = container.IsUnlocked;
            this.IsCompleted = container.IsCompleted;
            this.IsOutdoor = container.IsOutdoor;
            
            // Analytics uses the fixed category "achievement" with the achievement id, so this
            // line must run after Id is assigned.
            Analytics = new TileAddressableAnalyticsData("achievement", Id);
        }
    }
}
