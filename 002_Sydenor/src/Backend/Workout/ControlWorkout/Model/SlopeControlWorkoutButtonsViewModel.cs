/*
 * Slope counterpart of the power buttons view model without an FTP value: copies route id and
 * route name, and throws ArgumentNullException for null contract data.
 */
using System;
using ArApp.Bff.Model.Content.Response.ControlWorkout;
using Sydenor.Backend.ContentProvider.Model;

namespace Sydenor.Backend.Workout.ControlWorkout.Model
{
    public class SlopeControlWorkoutButtonsViewModel : IContentData
    {
        /// <summary>
        /// Route name stays settable after construction; route id does not.
        /// </summary>
        public string RouteName { get; set; }
        public int RouteId { get; }

        public SlopeControlWorkoutButtonsViewModel(SlopeControlWorkoutButtonsViewModelContractData data)
        {
            if (data is null)
            {
                throw new ArgumentNullException(nameof(data), "Contract data cannot be null.");
            }

            RouteId = data.RouteId;
            RouteName = data.RouteName;
        }
    }
}
