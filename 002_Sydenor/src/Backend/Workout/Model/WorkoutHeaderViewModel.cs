using System;
using System.Collections.Generic;
using System.Linq;
using ArApp.Bff.Model.Content.Response.Workout;
using ArApp.Bff.Model.Response;
using Sydenor.Backend.Common.Interfaces;
using Sydenor.Backend.ContentProvider.Model;

namespace Sydenor.Backend.Workout.Model
{
    /// <summary>
    /// Meta-view model.
    /// Has access to children:
    /// <list type="bullet">
    /// <item>
    /// <see cref="WorkoutChartViewModel"/>
    /// </item>
    /// </list>
    /// </summary>
    public class WorkoutHeaderViewModel : IContentData
    {
        /// <summary>
        /// Workout name.
        /// </summary>
        public string Name { get; }

        /// <summary>
        /// Workout description.
        /// </summary>
        public string Description { get; }

        /// <summary>
        /// Total workout duration.
        /// </summary>
        public float Duration { get; }

        /// <summary>
        /// Training stress score.
        /// </summary>
        public int Tss { get; }

        /// <summary>
        /// Coins for completion.
        /// </summary>
        public int CoinsForCompletion { get; }

        /// <summary>
        /// Collection of workout tags.
        /// </summary>
        public IReadOnlyList<WorkoutTagViewModel> Tags { get; }

        /// <summary>
        /// Created by view model.
        /// </summary>
        public Backend.Content.Model.CreatedByViewModel CreatedBy { get; }

        /// <summary>
        /// Partner view model.
        /// </summary>
        public Backend.Content.Model.PartnerViewModel Partner { get; }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="data">Contract data.</param>
        /// <exception cref="ArgumentNullException">Thrown if data is null.</exception>
        public WorkoutHeaderViewModel(WorkoutHeaderViewModelContractData data)
        {
            // Rejects a null contract before any property is read.
            if (data == null)
                throw new ArgumentNullException(nameof(data), "Contract data cannot be null.");

            Name = data.Name;
            Description = data.Description;
            Duration = data.Duration;
            Tss = data.Tss;
            CoinsForCompletion = data.CoinsForCompletion;
            // Tags stays null when the contract has none. Each tag is passed to the view model as
            // slug then name, which is the constructor's parameter order.
            Tags = data.Tags?.Select(tag => new WorkoutTagViewModel(tag.Slug, tag.Name)).ToList();
            // Creator and partner are optional and stay null when absent.
            CreatedBy = data.CreatedBy != null ? new Backend.Content.Model.CreatedByViewModel(data.CreatedBy) : null;
            Partner = data.Partner != null ? new Backend.Content.Model.PartnerViewModel(data.Partner) : null;
        }
    }
}
