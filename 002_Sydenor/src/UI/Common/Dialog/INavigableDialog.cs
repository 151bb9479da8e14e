/*
 * Dialogs that take navigation updates from a given UINavigation.
 */
using Sydenor.UI.Common.Navigation;

namespace Sydenor.UI.Common.Dialog
{
    public interface INavigableDialog
    {
        void UpdateNavigation(UINavigation navigation);
    }
}
