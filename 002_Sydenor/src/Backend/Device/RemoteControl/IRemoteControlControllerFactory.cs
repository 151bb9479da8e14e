/*
 * Builds a RemoteControlController for a given BaseDevice.
 */
namespace Sydenor.Backend.Device.RemoteControl
{
    public interface IRemoteControlControllerFactory
    {
        RemoteControlController CreateRemoteControlController(BaseDevice device);
    }
}
