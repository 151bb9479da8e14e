/*
 * Desktop device source view; it uses DeviceSourceViewBase exactly as it is.
 */
namespace Sydenor.UI.Device
{
    public class DeviceSourceViewDesktop : DeviceSourceViewBase
    {
    }
}
