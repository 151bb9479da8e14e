/*
 * Live segment connection type; None is zero, so it is the default value.
 */
namespace Sydenor.Backend.LiveSegment.Model
{
    public enum LiveSegmentConnectionType
    {
        None,
        Error,
        Common,
        Premium
    }
}
