/*
 * Shape options for buttons: plain or round.
 */
namespace Sydenor.UI.Common.Factories
{
    public enum ButtonStyle
    {
        Plain,
        Round
    }
}
