/*
 * Screen type that keeps the overlay behaviour but shows a fully transparent background.
 */
using Sydenor.UI.Common.Consts;
using Sydenor.UI.Common.Screens;

namespace Sydenor.UI.Common.ScreenSystem
{
    public class EmptyScreen : OverlayScreen
    {
        protected override void Initialize()
        {
            base.Initialize();
        
            // This must come after base.Initialize, because the Image that BackgroundColor writes
            // to is added there.
            BackgroundColor = Colors.Clear;
        }
    }    
}
