/*
 * Shapes dialog state into JSON objects for the companion app. Each dialog kind has its own
 * IDialogData class, and JsonPropertyName fixes its camelCase wire names. The static factory
 * builds the FTP and ride-next payloads from plain values or a recommendation view model.
 * RatingDialogData has no builder in the factory and is set field by field.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Serialization;
using Sydenor.Backend.Recommendation.Model;

namespace Sydenor.Backend.Network.SignalR.AppState.Models.Dialog
{
    public class RatingDialogData : IDialogData
    {
        [JsonPropertyName("isFavourite")]
        public bool IsFavourite { get; set; }
        [JsonPropertyName("ratingSent")]
        public bool RatingSent { get; set; }
        [JsonPropertyName("userRating")]
        public int UserRating { get; set; }
    }

    public class NewFtpDialogData : IDialogData
    {
        [JsonPropertyName("newFtp")]
        public double NewFtp { get; set; }
        [JsonPropertyName("oldFtp")]
        public double OldFtp { get; set; }
        [JsonPropertyName("isAutoEstimationMode")]
        public bool IsAutoEstimationMode { get; set; }
        [JsonPropertyName("testFtp")]
        public bool TestFtp { get; set; }
    }

    /// <summary>
    /// Type is always Recommended when the factory builds an item, and RecommendationId is copied
    /// from the source item unchanged.
    /// </summary>
    public class RideNextDialogItemData
    {
        [JsonPropertyName("index")]
        public int Index { get; set; }
        [JsonPropertyName("type")]
        public RideNextDialogButtonDataType Type { get; set; }
        [JsonPropertyName("recommendationId")]
        public string RecommendationId { get; set; }
    }

    public class RideNextDialogData : IDialogData
    {
        [JsonPropertyName("title")]
        public string Title { get; set; }
        /// <summary>
        /// Nullable so the payload can say there is no current route; it is null whenever
        /// CurrentRoute is null.
        /// </summary>
        [JsonPropertyName("routeId")]
        public int? RouteId { get; set; }
        /// <summary>
        /// Filled from Select's index overload, so three recommended items get indexes 0, 1 and 2.
        /// When the view model has no item list, this becomes an empty list, never null.
        /// </summary>
        [JsonPropertyName("items")]
        public List<RideNextDialogItemData> Items { get; set; }
    }

    public static class DialogDataFactory
    {
        /// <summary>
        /// Copies the four values as given; nothing is compared or rounded, so OldFtp may equal
        /// NewFtp.
        /// </summary>
        public static NewFtpDialogData CreateNewFtpDialogData(double newFtp, double oldFtp, bool isAutoEstimationMode, bool testFtp) =>
            new() { NewFtp = newFtp, OldFtp = oldFtp, IsAutoEstimationMode = isAutoEstimationMode, TestFtp = testFtp };

        /// <summary>
        /// The items keep the order of the screen's tiles, so an incoming choice can name its tile
        /// by index.
        /// </summary>
        public static RideNextDialogData CreateRideNextDialogData(RideNextRecommendationViewModel data) => new()
        {
            Title = data.Title,
            RouteId = data.CurrentRoute?.Id,
            Items = data.RecommendedItems?.Select((item, index) => new RideNextDialogItemData
            {
                Index = index,
                Type = RideNextDialogButtonDataType.Recommended,
                RecommendationId = item.RecommendationId
            }).ToList() ?? new List<RideNextDialogItemData>()
        };
    }
}
