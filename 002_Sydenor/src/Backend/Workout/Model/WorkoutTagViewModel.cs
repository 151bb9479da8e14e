namespace Sydenor.Backend.Workout.Model
{
    /// <summary>
    /// Representation of the workout tag.
    /// </summary>
    public class WorkoutTagViewModel
    {
        /// <summary>
        /// Tag name.
        /// </summary>
        public string Name { get; }

        /// <summary>
        /// Tag slug - used for tag identification.
        /// </summary>
        public string Slug { get; }

        /// <summary>
        /// The parameter order is slug then text, the reverse of the property order, so callers
        /// must pass the slug first.
        /// </summary>
        public WorkoutTagViewModel(string slug, string text)
        {
            Slug = slug;
            Name = text;
        }
    }
}
