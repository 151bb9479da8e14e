/*
 * Tile model for the workout creator that copies the title, description and link text from the
 * server contract data.
 */
using ArApp.Bff.Model.Content.Response.Workout;
using Sydenor.Backend.AnalyticsNew.Common;
using Sydenor.Backend.ContentProvider.Model;
using PeldaRia.Analytics;

namespace Sydenor.Backend.Workout.Model
{
    /// <summary>Tile that leads to the workout creator (on the riders' portal).</summary>
    public sealed class WorkoutCreatorTileViewModel : BaseTileViewModel
    {
        public string Title { get; }
        public string Description { get; }
        public string LinkText { get; }

        /// <summary>
        /// The analytics data is the same for every instance: its path equals the container's
        /// "workout-creator-tile" component, and its second argument is null.
        /// </summary>
        public override IAddressableViewAnalyticsData Analytics { get; } = new TileAddressableAnalyticsData("workout-creator-tile", null);

        public WorkoutCreatorTileViewModel(WorkoutCreatorTileViewModelContractData data) : base(string.Empty, null)
        {
            Title = data.Title;
            Description = data.Description;
            LinkText = data.LinkText;
        }
    }
}
