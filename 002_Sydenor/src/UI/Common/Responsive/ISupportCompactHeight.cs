/*
 * Reports a preferred height and a compact height for responsive layout.
 */
namespace Sydenor.UI.Common.Responsive
{
    public interface ISupportCompactHeight
    {
        float PreferredHeight { get; }
        float CompactHeight { get; }
    }
}
