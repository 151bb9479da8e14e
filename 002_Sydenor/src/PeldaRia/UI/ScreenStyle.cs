/*
 * Four small UI enums. Only HorizontalAlignment sets its values explicitly (Left 0, Center 1,
 * Right 2); the other three number their members implicitly.
 */
namespace PeldaRia.UI
{
    public enum HorizontalAlignment
    {
        Left = 0,
        Center = 1,
        Right = 2
    }

    public enum IconPosition
    {
        Left,
        Right
    }

    public enum PlatformType
    {
        Mobile,
        Desktop,
        TvOS
    }

    public enum ScreenStyle
    {
        Plain,
        Overlay
    }
}
