namespace Sydenor.Backend.Multiplayer.DataAdapter.Dummy
{
    /// <summary>
    /// Server time processor for rides without an event start: there is no countdown to correct.
    /// </summary>
    public class DummyMultiplayerServerTimeProcessor : IMultiplayerServerTimeProcessor
    {
        public void UpdateServerTimeToStart(int time)
        {
        }

        public double ServerTimeCorrection => 0;
    }
}
