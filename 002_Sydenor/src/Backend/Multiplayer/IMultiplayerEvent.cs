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

    /// <summary>
    /// A multiplayer training that is an event (race, group ride) with its own clock.
    /// </summary>
    public interface IMultiplayerEvent<out TMainRider> : IMultiplayerTraining<TMainRider>, IMultiplayerEvent
        where TMainRider : IMultiplayerRider
    {
    }
}
