/*
 * Abstract base for tile view models that stores a recommendation id and an optional caption tag,
 * and requires each subclass to supply its own analytics data.
 */
using PeldaRia.Analytics;

namespace Sydenor.Backend.ContentProvider.Model
{
    public abstract class BaseTileViewModel : IRecommendedContentData
    {
        public abstract IAddressableViewAnalyticsData Analytics { get;}
        public string CaptionTag { get; }


        protected BaseTileViewModel(string recommendationId, string captionTag = null)
        {
            RecommendationId = recommendationId;
            CaptionTag       = captionTag;
        }
        public string RecommendationId { get; }
    }
}
