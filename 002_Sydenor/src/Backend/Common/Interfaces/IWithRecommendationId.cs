namespace Sydenor.Backend.Common.Interfaces
{
    /// <summary>
    /// Types of entities with recommendation ids.
    /// </summary>
    public interface IWithRecommendationId
    {
        /// <summary>
        /// Id used to tag recommended entities for analytics.
        /// </summary>
        string RecommendationId { get; }
    }
}
