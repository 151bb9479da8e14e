namespace Sydenor.Backend.ContentProvider.Model
{
    /// <inheritdoc/>
    /// <summary>
    /// DTO for entities that has recommended by provided id and context. Recommendation id is usully used for analytieches purposes.
    /// </summary>
    public interface IRecommendedContentData : IContentData
    {
        /// <summary>
        /// Used mainly to attribute analytics to a recommendation.
        /// </summary>
        string RecommendationId { get; }
    }
}
