/*
 * Sealed view model for the slope control workout header that copies title and description from
 * contract data; null data throws ArgumentNullException.
 */
using System;
using ArApp.Bff.Model.Content.Response.ControlWorkout;
using Sydenor.Backend.ContentProvider.Model;

namespace Sydenor.Backend.Workout.ControlWorkout.Model
{
    public sealed class SlopeControlWorkoutHeaderViewModel : IContentData
    {
        public string Title { get; }
        public string Description { get; }

        public SlopeControlWorkoutHeaderViewModel(SlopeControlWorkoutHeaderViewModelContractData data)
        {
            if (data is null)
            {
                throw new ArgumentNullException(nameof(data), "Contract data cannot be null.");
            }

            // Values are copied as given, with no defaults for null.
            Title = data.Title;
            Description = data.Description;
        }
    }
}
