/*
 * Routes content-menu button clicks to screen-stack operations: a back button pops the top screen,
 * a user-menu button toggles its target screen, and any other content-menu button navigates to its
 * address. Before navigating, an open extended menu screen is popped so screens opened from the
 * menu do not pile up, and navigation is skipped when that pop already leaves the requested
 * address current.
 */
using Sydenor.Backend.ContentProvider;
using Sydenor.Backend.User;
using Sydenor.Backend.User.Model;
using Sydenor.UI.Common.ScreenSystem;
using Sydenor.UI.ContentMenu.Buttons;
using PeldaRia.UI.Controller;

namespace Sydenor.UI.ContentMenu
{
public class ContentMenuController : ViewController
{
    private IUserProfileManager userProfileManager;

    /// <summary>
    /// Reads the profile from the manager on every access, so it is only usable after Awake has
    /// resolved the manager.
    /// </summary>
    public IUserProfile UserData => userProfileManager.GetUser();

    protected override void Awake()
    {
        base.Awake();
        userProfileManager = Caliburn.Micro.IoC.Get<IUserProfileManager>();
    }
    
    public void ButtonClicked(BaseContentMenuButton button)
    {
        // Patterns are tested top to bottom and the first match wins, so the case order decides
        // which branch handles a button that matches more than one type.
        switch (button)
        {
            case BackContentMenuButton backButton:
            {
                Screens.Pop(Screens.TopScreen, true);
                break;
            }
            case UserMenuButton userMenuButton:
                PopupContentMenuButtonNavigate(userMenuButton.Address);
                break;
            
            case ContentMenuButton nav:
                ContentMenuButtonNavigate(nav.Address);
                break;
        }
    }
    
    private void PopupContentMenuButtonNavigate(IScreenAddress address)
    {
        // Toggle behaviour: clicking the user-menu entry whose screen is already current closes it
        // instead of pushing it a second time.
        if (Screens.CurrentAddress.Equals(address))
        {
            Screens.Pop(Screens.TopScreen, true);
            return;
        }
        
        ContentMenuButtonNavigate(address);
    }

    private void ContentMenuButtonNavigate(IScreenAddress address)
    {
        //pop nested screens when menu is opened
        if (Screens.TopScreen is ExtendedMenuScreen)
        {
            Screens.Pop(Screens.TopScreen, true);
            
            //if the same screen was opened inside menu and the menu item is clicked, pop is enough
            if (Screens.CurrentAddress != null && Screens.CurrentAddress.Equals(address))
            {
                return;
            }
        }

        // Reached when no extended menu was open, or when popping it left a different screen
        // current.
        Screens.NavigateTo(address);
    }
}
}
