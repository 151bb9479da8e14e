/*
 * Gives Fps as a double and FrameIndex as a long.
 */
namespace PeldaRia.Utils.Performance
{
    public interface IFpsCounter
    {
        double Fps { get; }
        long FrameIndex { get; }
    }
}
