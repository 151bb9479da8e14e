/*
 * Static helpers that switch a screen's UINavigation on or off, and do nothing when the screen has
 * none. Enabling turns the navigation on, rebuilds its topology, and then lets an INavigableScreen
 * update. Disabling deselects, clears and then disables it.
 */
using Sydenor.UI.Common.Screens;
using UnityEngine;

namespace Sydenor.UI.Common.Navigation
{
    public static class UINavigationToggler
    {
        public static void TryEnableScreenNavigation(BaseScreen topScreen)
        {
            UINavigation topScreenNavigation = topScreen.GetComponent<UINavigation>();
            if (topScreenNavigation == null)
            {
                return;
            }

            topScreenNavigation.enabled = true;
            // The screen's own UpdateNavigation runs after this rebuild, so it works on the fresh
            // topology.
            topScreenNavigation.UpdateTopology();
            if (topScreen is INavigableScreen navigableScreen)
            {
                navigableScreen.UpdateNavigation();
            }
        }

        public static void TryDisableScreenNavigation(BaseScreen topScreen)
        {
            UINavigation topScreenNavigation = topScreen.GetComponent<UINavigation>();
            if (topScreenNavigation == null)
            {
                return;
            }

            // Deselecting comes before Clear, so the selection is released while its nodes are
            // still registered.
            topScreenNavigation.Deselect();
            topScreenNavigation.Clear();
            topScreenNavigation.enabled = false;
        }
    }
}
