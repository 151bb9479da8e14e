/*
 * A message that carries the chosen video quality level and whether auto quality is selected, both
 * fixed at construction.
 */
namespace Sydenor.UI.Menu.Settings
{
	public class VideoQualityChangedMessage
	{
		public int VideoQuality { get; private set; }

		public bool Auto { get; private set; }

		public VideoQualityChangedMessage(int quality, bool auto)
		{
			VideoQuality = quality;
			Auto = auto;
		}
	}
}
