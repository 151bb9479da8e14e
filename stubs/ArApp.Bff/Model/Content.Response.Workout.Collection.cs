// Stand-in for the maker's BFF model (namespace ArApp.Bff.Model.Content.Response.Workout.Collection): DTOs read from the BFF's JSON, members as the app uses them.
using System;
using System.Collections.Generic;

namespace ArApp.Bff.Model.Content.Response.Workout.Collection
{
    public class WorkoutCollectionTileViewModelContractData
    {
        public string Description { get; set; }
        public string IconUrl { get; set; }
        public string ImageUrl { get; set; }
        public bool IsEditable { get; set; }
        public int ItemsCount { get; set; }
        public string LinkUrl { get; set; }
        public string Name { get; set; }
        public string Slug { get; set; }
    }
}
