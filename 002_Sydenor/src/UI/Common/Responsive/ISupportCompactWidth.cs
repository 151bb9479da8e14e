/*
 * Reports a preferred width and a compact width for responsive layout.
 */
namespace Sydenor.UI.Common.Responsive
{
    public interface ISupportCompactWidth
    {
        float PreferredWidth { get; }
        float CompactWidth { get; }
    }
}
