/*
 * Side panel view contract: it sets a title, registers a close action, and updates navigation when
 * its callback asks for it.
 */
using System;
using Sydenor.UI.Common.Navigation;

namespace Sydenor.UI.Common.SidePanelScreen
{
    public interface IPanelView
    {
        void SetTitle(string title);
        void OnClose(Action action);
        Action NeedsUpdateNavigation { get; set; }
        void UpdateNavigation(UINavigation navigation);
    }
}
