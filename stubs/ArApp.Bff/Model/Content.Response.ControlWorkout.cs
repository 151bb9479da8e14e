// Stand-in for the maker's BFF model (namespace ArApp.Bff.Model.Content.Response.ControlWorkout): DTOs read from the BFF's JSON, members as the app uses them.
using System;
using System.Collections.Generic;

namespace ArApp.Bff.Model.Content.Response.ControlWorkout
{
    public class PowerControlWorkoutButtonsViewModelContractData
    {
        public int Ftp { get; set; }
        public int RouteId { get; set; }
        public string RouteName { get; set; }
    }
    public class PowerControlWorkoutHeaderViewModelContractData
    {
        public string Description { get; set; }
        public string Title { get; set; }
    }
    public class SlopeControlWorkoutButtonsViewModelContractData
    {
        public int RouteId { get; set; }
        public string RouteName { get; set; }
    }
    public class SlopeControlWorkoutHeaderViewModelContractData
    {
        public string Description { get; set; }
        public string Title { get; set; }
    }
}
