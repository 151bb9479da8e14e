namespace Sydenor.Backend.Network.SignalR.Hubs.CompApp.Messages
{
    /// <summary>
    /// An action requested by the companion app; actions with a payload come as CompAppActionMessage&lt;T&gt;.
    /// </summary>
    public class CompAppActionMessage
    {
        public CompAppIncomingActionType Action { get; }

        public CompAppActionMessage(CompAppIncomingActionType action)
        {
            Action = action;
        }
    }

    public class CompAppActionMessage<T> : CompAppActionMessage
    {
        public T Data { get; }

        public CompAppActionMessage(CompAppIncomingActionType action, T data) : base(action)
        {
            Data = data;
        }
    }
}
