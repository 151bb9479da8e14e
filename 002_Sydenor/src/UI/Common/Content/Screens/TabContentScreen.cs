/*
 * On each address change, rebuilds the screen's tab content. The address must belong to the
 * dashboard screen and carry an "active-tab" parameter. Otherwise ArgumentOutOfRangeException is
 * thrown. The previous tab view is destroyed and a new RowContentView, named after the tab,
 * becomes the content.
 */
using Sydenor.Backend.ContentProvider;
using Sydenor.UI.Common.Content.Layouts;
using PeldaRia.UI;
using System;

namespace Sydenor.UI.Common.Content.Screens
{
    public abstract class TabContentScreen : ContentScreen
    {
        private UIRect currentTab;

        protected override void OnAddressChanged()
        {
            base.OnAddressChanged();

            if (!Address.IsOfScreen(DashboardScreenAddress.Any))
                throw new ArgumentOutOfRangeException("Address", $"For TabContentScreen is expected address of root DashboardScreen");

            string parameterName = null;

            // The typed DashboardScreenTab value is tried first, then the raw string. The name
            // uses the string when one was found, and otherwise the enum name.
            if (!Address.TryGetParameter<DashboardScreenTab>("active-tab", out var parameter) &&
                !Address.TryGetParameter("active-tab", out parameterName))
                throw new ArgumentOutOfRangeException("Address", "For TabContentScreen is expected parameter active-tab.");

            var name = string.IsNullOrEmpty(parameterName) ? $"{parameter:G}" : parameterName;
            
            if (currentTab != null)
                Destroy(currentTab.gameObject);
            
            currentTab = Create<RowContentView>(transform, "ContentTab - " + name);

            // Keeps the dialogs view above the newly created tab.
            SetDialogsViewAsLastSibling();

            // Navigable content can then request a navigation update from the screen.
            if (currentTab is INavigableLegacy navigableContent)
                navigableContent.NeedsNavigationUpdate = () => NeedsNavigationUpdate = true;

            SetContentView(currentTab);
            NeedsNavigationUpdate = true;
        }
    }
}
