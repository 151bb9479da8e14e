/*
 * Immutable message naming the remote-control type and the command it produced, published to the
 * messenger for each received command.
 */
namespace Sydenor.Backend.Device.RemoteControl
{
    public class RemoteControlCommandReceivedMessage
    {
        public RemoteControlCommandReceivedMessage(RemoteControlType type, RemoteControlCommandType command)
        {
            Type = type;
            Command = command;
        }

        public RemoteControlCommandType Command { get; }
        public RemoteControlType Type { get; }
    }
}
