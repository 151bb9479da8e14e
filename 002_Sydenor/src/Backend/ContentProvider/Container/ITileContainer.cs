using Sydenor.Backend.ContentProvider.Model;

namespace Sydenor.Backend.ContentProvider.Container
{
    /// <summary>
    /// Container with content to be show in collection.
    /// </summary>
    public interface ITileContainer : IDataContentContainer, IContentContainer
    {
        /// <summary>
        /// View model used to show the tile in a collection.
        /// </summary>
        BaseTileViewModel ViewModel { get; }
    }
}
