using System.Text.Json.Serialization;

namespace Sydenor.Backend.Network.SignalR.AppState.Models.Action
{
    /// <summary>
    /// The payload of a SendAction message; it is sent to the companion app as JSON.
    /// </summary>
    public interface ISendActionData
    {
    }

    public class FlashMessageSendActionData : ISendActionData
    {
        public FlashMessageSendActionData(string message) => Message = message;

        [JsonPropertyName("message")]
        public string Message { get; }
    }
}
