using ArApp.Bff.Model.Response;
using Newtonsoft.Json;
using PeldaRia.Utils;

namespace Sydenor.Backend.Workout.Model
{
    /// <summary>
    /// Represents view model of workout tags.
    /// </summary>
    public class WorkoutTag
    {
        /// <summary>
        /// Gets the name of the tag.
        /// </summary>
        public string Name { get; }

        /// <summary>
        /// Gets the slug of the tag, which is a URL-friendly identifier.
        /// </summary>
        public string Slug { get; }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="container">Tag contract data.</param>
        public WorkoutTag(TagContractData container)
        {
            // There is no null check, so a null container throws NullReferenceException here.
            Name = container.Name;
            Slug = container.Slug;
        }
    }
}
