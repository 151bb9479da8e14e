namespace Sydenor.UI.Common.Views
{
    /// <summary>
    /// Marks an overlay view that is not part of its container's content height.
    /// </summary>
    public interface IIgnoreDynamicHeight
    {
    }
}
