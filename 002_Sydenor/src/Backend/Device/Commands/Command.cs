/*
 * Describes a request sent to a device and the answer it gets back. A Command holds its type, an
 * untyped parameter object and an optional callback. InvokeAction wraps the raw response code in a
 * CommandResponseStatus and hands it, with any response data, to that callback.
 */
namespace Sydenor.Backend.Device.Commands
{
    public class CommandResponseStatus
    {
        public CommandResponseStatus(CommandResponseCode responseCode)
        {
            ResponseCode = responseCode;
        }

        public CommandResponseCode ResponseCode { get; }

        public bool IsSuccess => ResponseCode == CommandResponseCode.Success;
    }

    /// <summary>
    /// A request to a device. It is immutable; its action runs once the device answers.
    /// </summary>
    public class Command
    {
        public Command(CommandType type, object parameters = null, CommandAction action = null)
        {
            Type = type;
            Parameters = parameters;
            Action = action;
        }

        public CommandType Type { get; }

        public object Parameters { get; }

        public CommandAction Action { get; }

        public void InvokeAction(CommandResponseCode responseCode, object responseData = null)
        {
            // With no action this call does nothing, so a command built without a callback can
            // still be answered.
            Action?.Invoke(new CommandResponseStatus(responseCode), responseData);
        }

        public void InvokeSuccessAction(object responseData = null)
        {
            InvokeAction(CommandResponseCode.Success, responseData);
        }

        public override string ToString() => $"{Type}({Parameters})";
    }
}
