/*
 * A mutable struct of tile set loading limits and preload flags; being a struct, it is copied on
 * every assignment.
 */
namespace Sydenor.UI.Training.Map
{
    public struct MapTileSetConfiguration
    {
        public float MaximumScreenSpaceError;
        public bool PreloadAncestors;
        public bool PreloadSiblings;
        public long MaximumCachedBytes;
        public uint LoadingDescendantLimit;
    }
}
