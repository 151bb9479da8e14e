/*
 * The one container id for a grid of routes in a collection.
 */
namespace Sydenor.Backend.Home.Content
{
    public static class HomeContent
    {
        public const string CollectionRoutesGridContainer = "CollectionRoutesGrid";
    }
}
