namespace Sydenor.Backend.Multiplayer.DataAdapter.Basic
{
    /// <summary>
    /// Main rider adapter for spectators: the watching user is known by uid, so its own entry in the
    /// room is not shown as a net rider.
    /// </summary>
    public class WatchMainRiderDataAdapter : DummyMainRiderDataAdapter
    {
        private readonly string clientFirebaseUid;

        public WatchMainRiderDataAdapter(string clientFirebaseUid)
        {
            this.clientFirebaseUid = clientFirebaseUid;
        }

        public override string MainRiderFirebaseUid => clientFirebaseUid;
    }
}
