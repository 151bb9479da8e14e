/*
 * A message that carries the newly chosen graphics quality level, fixed at construction.
 */
namespace Sydenor.UI.Menu.Settings
{
	public class GraphicsQualityChangedMessage
	{
		public int GraphicsQuality { get; private set; }

		public GraphicsQualityChangedMessage(int quality)
		{
			GraphicsQuality = quality;
		}
	}
}
