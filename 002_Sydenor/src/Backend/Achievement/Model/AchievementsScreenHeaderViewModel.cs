/*
 * Summary figures for the achievements screen header, copied once from a response contract. They
 * cover total and earned points, outdoor and indoor achievement counts, and the number of
 * completed challenges.
 */
using System;
using ArApp.Bff.Model.Content.Response.Achievement;
using Sydenor.Backend.ContentProvider.Model;

namespace Sydenor.Backend.Achievement.Model
{
    public class AchievementsScreenHeaderViewModel : IContentData
    {
        public string Title 
        {
            get;
        }
        
        public int AchievementsPointsTotal 
        {
            get;
        }
        
        public int AchievementsPointsEarned 
        {
            get;
        }
        
        public int OutdoorAchievementsCountTotal 
        {
            get;
        }
        
        public int OutdoorAchievementsCountCompleted 
        {
            get;
        }
        
        public int IndoorAchievementsCountTotal 
        {
            get;
        }
        
        public int IndoorAchievementsCountCompleted 
        {
            get;
        }

        public int CompletedChallengesCount 
        {
            get;
        }

        /// <summary>
        /// A null container throws ArgumentNullException with a message. Every other value is
        /// stored as received, with no check that earned points or completed counts stay within
        /// their totals.
        /// </summary>
        public AchievementsScreenHeaderViewModel(AchievementsScreenHeaderViewModelContractData container)
        {
            if (container == null)
            {
                throw new ArgumentNullException(nameof(container), "Container cannot be null");
            }
            this.Title = container.Title;
            this.AchievementsPointsTotal = container.AchievementsPointsTotal;
            this.AchievementsPointsEarned = container.AchievementsPointsEarned;
            this.OutdoorAchievementsCountTotal = container.OutdoorAchievementsCountTotal;
            this.OutdoorAchievementsCountCompleted = container.OutdoorAchievementsCountCompleted;
            this.IndoorAchievementsCountTotal = container.IndoorAchievementsCountTotal;
            this.IndoorAchievementsCountCompleted = container.IndoorAchievementsCountCompleted;
            this.CompletedChallengesCount = container.CompletedChallengesCount;
        }
    }
    
    
}
