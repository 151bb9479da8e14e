/*
 * Overlay styles; Full is the default value 0.
 */
namespace Sydenor.UI.Tutorial.NewUserTutorial
{
    public enum OverlayStyle
    {
        Full,
        Focused,
        Gradient
    }
}
