/*
 * Desktop variant of the selected-device view, with no changes to the base.
 */
namespace Sydenor.UI.Device.PlatformSpecific
{
    public class SelectedDeviceViewDesktop : SelectedDeviceViewBase
    {
    }
}
