/*
 * Parameterless address of the notification screen; every instance carries empty parameters.
 */
namespace Sydenor.Backend.ContentProvider
{
    public class NotificationOverlayScreenAddress : BaseScreenAddress
    {
        public NotificationOverlayScreenAddress() : base(ScreenType.NotificationScreen, AddressParameters.Empty)
        {
        }
    }
}
