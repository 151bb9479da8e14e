namespace Sydenor.Backend.ContentProvider.Container
{
    /// <summary>
    /// Recommended width for the tile. This value depends on the container size
    /// </summary>
    public interface ICustomWidthTileContainer
    {
        /// <summary>
        /// Depends on the size of the enclosing container.
        /// </summary>
        float TileWidth { get; }
    }
}
