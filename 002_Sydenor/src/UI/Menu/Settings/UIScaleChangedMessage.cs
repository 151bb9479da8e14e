/*
 * A message with no data; receiving it is the signal that the UI scale changed.
 */
namespace Sydenor.UI.Menu.Settings
{
	public class UIScaleChangedMessage
	{
	}
}
