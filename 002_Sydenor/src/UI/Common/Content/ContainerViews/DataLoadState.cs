/*
 * Load states of a content container, including loading more and initializing.
 */
namespace Sydenor.UI.Common.Content.ContainerViews
{
    public enum DataLoadState
    {
        Empty,
        Error,
        Loading,
        LoadingMore,
        Ready,
        Initializing
    }
}
