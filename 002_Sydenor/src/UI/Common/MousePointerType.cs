/*
 * Mouse pointer kinds: Default, Hand and Sanduhr.
 */
namespace Sydenor.UI.Common
{
    public enum MousePointerType
    {
        Default,
        Hand,
        Sanduhr
    }
}
