/*
 * Immutable tile data for one workout collection, copied from the BFF contract. Its analytics data
 * marks it as a workout-collection tile and identifies it by slug.
 */
using System;
using ArApp.Bff.Model.Content.Response.Workout.Collection;
using Sydenor.Backend.AnalyticsNew.Common;
using Sydenor.Backend.ContentProvider.Model;
using PeldaRia.Analytics;

namespace Sydenor.Backend.Workout.WorkoutCollection.Model
{
    public sealed class WorkoutCollectionTileViewModel : BaseTileViewModel
    {
        public string Name { get; }
        public string Slug { get; }
        public bool IsEditable { get; }
        public int ItemsCount { get; }
        public string ImageUrl { get; }
        public string LinkUrl { get; }
        public string IconUrl { get; }
        public string Description { get; }

        public override IAddressableViewAnalyticsData Analytics { get; }

        public WorkoutCollectionTileViewModel(WorkoutCollectionTileViewModelContractData data) : base(string.Empty, null)
        {
            // Null contract data is rejected up front instead of failing on the first property
            // read.
            if (data == null)
            {
                throw new ArgumentNullException(nameof(data), "Contract data cannot be null.");
            }

            Name = data.Name;
            Slug = data.Slug;
            IsEditable = data.IsEditable;
            ItemsCount = data.ItemsCount;
            IconUrl = data.IconUrl;
            ImageUrl = data.ImageUrl;
            LinkUrl = data.LinkUrl;
            Description = data.Description;
            // This must follow the Slug assignment, because the analytics key is read from that
            // property.
            Analytics = new TileAddressableAnalyticsData("workout-collection-tile", Slug);
        }
    }
}
