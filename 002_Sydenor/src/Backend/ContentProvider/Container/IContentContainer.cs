namespace Sydenor.Backend.ContentProvider.Container
{
    /// <summary>
    /// Container with data to be shown.
    /// </summary>
    public interface IContentContainer
    {
        /// <summary>
        /// Return address for the container.
        /// </summary>
        IAddressable Address { get; }
    }
}
