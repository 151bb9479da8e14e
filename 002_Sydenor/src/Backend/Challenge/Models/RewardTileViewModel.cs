/*
 * Reward tile view model that copies id, title, description, image URL and lock state from
 * contract data after a null check.
 */
using System;
using ArApp.Bff.Model.Content.Response.Common;
using Sydenor.Backend.AnalyticsNew.Common;
using Sydenor.Backend.ContentProvider.Model;
using PeldaRia.Analytics;

namespace Sydenor.Backend.Challenge.Models
{
    /// <summary>
    /// View Model for a reward tile on challenge summary page
    /// </summary>
    public class RewardTileViewModel : BaseTileViewModel
    {
        /// <summary>
        /// Empty recommendation id and null caption tag; null data throws ArgumentNullException.
        /// </summary>
        public RewardTileViewModel(RewardTileViewModelContractData data) : base("", null)
        {
            if (data is null)
            {
                throw new ArgumentNullException(nameof(data), "Contract data cannot be null.");
            }
            this.Id = data.Id;
            this.Title = data.Title;
            this.Description = data.Description;
            this.ImageUrl = data.ImageUrl;
            this.IsLocked = data.IsLocked;
            // Analytics reuse the "challenge" category, keyed by the reward id.
            this.Analytics = new TileAddressableAnalyticsData("challenge", data.Id);
        }

        public string Id { get; }

        public string Title { get; }

        public string Description { get; }

        public string ImageUrl { get; }

        public bool IsLocked { get; }

        public override IAddressableViewAnalyticsData Analytics { get; }
    }
}
