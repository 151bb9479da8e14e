/*
 * Fixed web addresses used directly: the knowledge base, a mailto address for support and a
 * fallback image for the loading screen.
 */
namespace Sydenor.Backend.Http.UrlProvider
{
    public static class SydenorDirectUrls
    {
        public const string SydenorKnowledgeBase = "https://support.product.example";
    
        public const string SydenorSupportEmail = "mailto:support@product.example";
        
        public const string FallbackLoadingScreenImageUrl = "https://cdn.product.example/cms/braking_c27d759067/braking_c27d759067.png";
    }
}
