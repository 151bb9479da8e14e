namespace Sydenor.Backend.Multiplayer.DataAdapter.Basic
{
    /// <summary>
    /// Main rider adapter of an online race; the race's own rider data is read as in a ride.
    /// </summary>
    public class RaceEventMainRiderDataAdapter : RideMainRiderDataAdapter
    {
        public RaceEventMainRiderDataAdapter(IMultiplayerEvent<IMultiplayerRider> training) : base(training)
        {
        }
    }
}
