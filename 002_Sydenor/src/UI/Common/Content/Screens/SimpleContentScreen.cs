/*
 * A generic content screen with a back-button menu and a row content view, which Escape closes
 * only while it is on top.
 */
using Sydenor.Backend.ContentProvider;
using Sydenor.UI.Common.Content.Layouts;
using Sydenor.UI.Common.Screens;
using Sydenor.UI.ContentMenu;
using PeldaRia.UI;

namespace Sydenor.UI.Common.Content.Screens
{
    public class SimpleContentScreen : ContentScreen
    {
        RowContentView contentView;
        protected override void Initialize()
        {
            base.Initialize();
            CloseOnEscape = true;

            contentView = UIRect.Create<RowContentView>(transform, "contentView");
            // The row view's callback sets the flag, so navigation is rebuilt on the next Update.
            contentView.NeedsNavigationUpdate = () => NeedsNavigationUpdate = true;
            SetContentView(contentView);
        }

        public override void OnEscape()
        {
            if(IsOnTop == false)
                return;

            base.OnEscape();
        }

        protected override void ContentMenuSetup(ContentMenuView menu)
        {
            menu.AddBackButton();
            // During Initialize this runs before the row view is set, so at that point only the
            // menu is linked.
            UpdateNavigation();
        }
    }
}
