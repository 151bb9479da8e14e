/*
 * Size variants for buttons, from Plain to Mini.
 */
namespace Sydenor.UI.Common.Factories
{
    public enum ButtonSize
    {
        Plain,
        Large,
        Small,
        Mini
    }
}
