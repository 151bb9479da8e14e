using System;
using System.Linq;
using ArApp.Bff.Model.Response;
using Sydenor.Backend.Utils;
using PeldaRia.Utils;

namespace Sydenor.Backend.Workout.Model
{
    /// <summary>
    /// Represents view model of a group of workout tags.
    /// </summary>
    public class WorkoutTagGroup
    {
        /// <summary>
        /// Name of the tag group.
        /// </summary>
        public string Name { get; }

        /// <summary>
        /// Slug urlized version of name of the tag group.
        /// </summary>
        public string Slug { get; }

        /// <summary>
        /// Collection of tags that are children of the tag group.
        /// </summary>
        public WorkoutTag[] Tags { get; }
        
        public WorkoutTagGroup(TagsContractData container)
        {
            if (container == null)
                throw new ArgumentNullException(nameof(container));

            Name = container.Name;
            Slug = container.Slug;
            // A null or empty tag list becomes the shared empty array, so Tags is never null.
            Tags = container.Tags.IsNullOrEmpty()
                ? Array.Empty<WorkoutTag>()
                : container.Tags.Select(x => new WorkoutTag(x)).ToArray();
        }
    }
}
