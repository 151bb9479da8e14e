/*
 * UI navigation contract: it reports border nodes as a NavBox, wires navigation from the given
 * surroundings, and raises a callback when a navigation update is needed.
 */
using System;
using Sydenor.UI.Common.Navigation;

namespace Sydenor.UI.Common.Content.Layouts
{
    public interface INavigable
    {
        Node.NavBox GetBorderNodes(UINavigation navigation);
        void Navigation(UINavigation navigation, Node.NavBox surroundings);
        Action NeedsNavigationUpdate { get; set; }
    }
}
