/*
 * Uses the base automatic-connection screen unchanged, with no navigation component added.
 */
namespace Sydenor.UI.Device
{
	public class DeviceAutomaticConnectionScreenMobile : DeviceAutomaticConnectionScreenBase
	{
	}
}
