/*
 * View model for power control workout buttons that copies route id, route name and FTP from
 * contract data and throws ArgumentNullException when that data is null.
 */
using System;
using ArApp.Bff.Model.Content.Response.ControlWorkout;
using Sydenor.Backend.ContentProvider.Model;

namespace Sydenor.Backend.Workout.ControlWorkout.Model
{
    public class PowerControlWorkoutButtonsViewModel : IContentData
    {
        /// <summary>
        /// Unlike the other properties, the route name can be changed after construction.
        /// </summary>
        public string RouteName { get; set; }
        public int RouteId { get; }
        public int Ftp { get; }

        public PowerControlWorkoutButtonsViewModel(PowerControlWorkoutButtonsViewModelContractData data)
        {
            if (data is null)
            {
                throw new ArgumentNullException(nameof(data), "Contract data cannot be null.");
            }

            RouteId = data.RouteId;
            RouteName = data.RouteName;
            Ftp = data.Ftp;
        }
    }
}
