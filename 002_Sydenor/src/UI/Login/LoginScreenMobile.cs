/*
 * Mobile login overrides the navigation hook with nothing, building no focus links.
 */
namespace Sydenor.UI.Login
{
    public class LoginScreenMobile : LoginScreenBase
    {
        protected override void UpdateNavigation()
        {
        }
    }
}
