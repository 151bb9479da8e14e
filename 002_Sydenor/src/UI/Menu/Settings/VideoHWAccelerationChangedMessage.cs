/*
 * A message that carries whether video hardware acceleration is now on, fixed at construction.
 */
namespace Sydenor.UI.Menu.Settings
{
    public class VideoHWAccelerationChangedMessage
    {
        public bool IsOn { get; private set; }

        public VideoHWAccelerationChangedMessage(bool isOn)
        {
            IsOn = isOn;
        }
    }
}
