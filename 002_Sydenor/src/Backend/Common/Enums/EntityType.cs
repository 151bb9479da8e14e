namespace Sydenor.Backend.Common.Enums
{
    /// <summary>
    /// Enum that represents types of the entities.
    /// </summary>
    public enum EntityType
    {
        /// <summary>
        /// Member order fixes the underlying numbers.
        /// </summary>
        Event,
        Route,
        Workout
    }
}
