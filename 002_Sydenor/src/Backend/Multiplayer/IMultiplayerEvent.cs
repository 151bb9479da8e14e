namespace Sydenor.Backend.Multiplayer
{
    public interface IMultiplayerEvent
    {
        /// <summary>
        /// Event time as a double.
        /// </summary>
        double EventTime { get; }
        bool IsRunning { get; }
    }
}
