/*
 * A tab content screen whose content menu is built by the shared main-menu setup in
 * ContentMenuView.
 */
using Sydenor.UI.ContentMenu;

namespace Sydenor.UI.Common.Content.Screens
{
    public class MainScreen : TabContentScreen
    {
        protected override void ContentMenuSetup(ContentMenuView menu)
        {
            ContentMenuView.MainContentMenuSetup(menu);
        }
    }
}
