/*
 * Screens that update their navigation on request, taking no arguments.
 */
namespace Sydenor.UI.Common.Screens
{
    public interface INavigableScreen
    {
        void UpdateNavigation();
    }
}
