/*
 * View model for a challenge header. It checks the contract data, builds a ChallengeItem from it,
 * and sets up tile analytics.
 */
using System;
using ArApp.Bff.Model.Content.Response.Challenge;
using Sydenor.Backend.AnalyticsNew.Common;
using Sydenor.Backend.ContentProvider.Model;
using PeldaRia.Analytics;

namespace Sydenor.Backend.Challenge.Models
{
    /// <summary>
    /// View Model for a challenge header
    /// </summary>
    public class ChallengeHeaderViewModel : BaseTileViewModel
    {
        /// <summary>
        /// Passes an empty recommendation id and a null caption tag to the base. A null data
        /// argument throws ArgumentNullException before any conversion runs.
        /// </summary>
        public ChallengeHeaderViewModel(ChallengeHeaderViewModelContractData data) : base("", null)
        {
            if (data is null)
            {
                throw new ArgumentNullException(nameof(data), "Contract data cannot be null.");
            }
            this.Data = new ChallengeItem(data);
            // Analytics use the category "challenge" and the id of the converted item.
            this.Analytics = new TileAddressableAnalyticsData("challenge", this.Data.Id);
        }

        public ChallengeItem Data { get; }

        public override IAddressableViewAnalyticsData Analytics { get; }
    }
}
