/*
 * Screen address for the welcome screen, with its screen type and empty parameters.
 */
using Sydenor.Backend.ContentProvider;

namespace Sydenor.UI.UIToolkit.Tutorial
{
    public class WelcomeToSydenorScreenAddress : BaseScreenAddress
    {
        public WelcomeToSydenorScreenAddress() : base(ScreenType.WelcomeToSydenor, AddressParameters.Empty)
        {
        }
    }
}
