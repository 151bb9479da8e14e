/*
 * Four edges, then four corners, numbered 0 to 7.
 */
namespace Sydenor.UI.Tutorial.NewUserTutorial
{
    public enum PointerLocation
    {
        Left,
        Right,
        Top,
        Bottom,

        TopLeft,
        TopRight,
        BottomLeft,
        BottomRight
    }
}
