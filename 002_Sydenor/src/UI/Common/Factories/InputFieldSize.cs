/*
 * Size variants for input fields: plain, small or large.
 */
namespace Sydenor.UI.Common.Factories
{
    public enum InputFieldSize
    {
        Plain,
        Small,
        Large
    }
}
