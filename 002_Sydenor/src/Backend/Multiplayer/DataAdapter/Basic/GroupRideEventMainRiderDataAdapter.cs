namespace Sydenor.Backend.Multiplayer.DataAdapter.Basic
{
    /// <summary>
    /// Main rider adapter of an online group ride; the group ride's own rider data is read as in a ride.
    /// </summary>
    public class GroupRideEventMainRiderDataAdapter : RideMainRiderDataAdapter
    {
        public GroupRideEventMainRiderDataAdapter(IMultiplayerEvent<IMultiplayerRider> training) : base(training)
        {
        }
    }
}
