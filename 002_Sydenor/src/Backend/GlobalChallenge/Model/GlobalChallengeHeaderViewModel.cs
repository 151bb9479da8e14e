/*
 * Copies the challenge header contract into a read-only view model holding the challenge dates,
 * logo, description, join flag and registered-user count.
 */
using System;
using ArApp.Bff.Model.Content.Response.GlobalChallenge;
using Sydenor.Backend.ContentProvider.Model;

namespace Sydenor.Backend.GlobalChallenge.Model
{
    public class GlobalChallengeHeaderViewModel : IContentData
    {
        public DateTime StartDate { get; }
        public DateTime EndDate { get; }
        public string LogoUrl { get; }
        public string Description { get; }
        public bool Joined { get; }
        public int RegisteredUsersCount { get; }
        
        public GlobalChallengeHeaderViewModel(GlobalChallengeHeaderViewModelContractData data)
        {
            StartDate = data.StartDate;
            EndDate = data.EndDate;
            LogoUrl = data.LogoUrl;
            Description = data.Description;
            // The contract's IsJoined becomes Joined; every other value keeps its name.
            Joined = data.IsJoined;
            RegisteredUsersCount = data.RegisteredUsersCount;
        }
    }
}
