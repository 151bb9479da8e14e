/*
 * Exposes the UIView that navigation should target for this view.
 */
using PeldaRia.UI;

namespace Sydenor.UI.Common.Navigation
{
    public interface INavigationTargetView
    {
        UIView NavigationTarget { get; }
    }
}
