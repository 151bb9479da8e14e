using System;
using ArApp.Bff.Model.Content.Response.Workout;
using Sydenor.Backend.ContentProvider.Model;
using PeldaRia.Analytics;

namespace Sydenor.Backend.Workout.Model
{
    /// <summary>
    /// View model containing workout table metrics.
    /// </summary>
    public class WorkoutTableViewModel : IContentData
    {
        /// <summary>
        /// Average wattage.
        /// </summary>
        public double AverageWatts { get; }

        /// <summary>
        /// Ftp min.
        /// </summary>
        public double MinFtp { get; }

        /// <summary>
        /// Ftp max.
        /// </summary>
        public double MaxFtp { get; }

        /// <summary>
        /// Intensity factor.
        /// </summary>
        public double IntensityFactor { get; }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="data">Contract data.</param>
        public WorkoutTableViewModel(WorkoutTableViewModelContractData data)
        {
            // Rejects a null contract. Every metric is copied as-is with no range checks.
            if (data == null)
                throw new ArgumentNullException(nameof(data), "Contract data cannot be null.");

            AverageWatts = data.AverageWatts;
            MinFtp = data.MinFtp;
            MaxFtp = data.MaxFtp;
            IntensityFactor = data.IntensityFactor;
        }
    }
}
