using MPCommon.Messages;
using Sydenor.Backend.Training.Route;
using PeldaRia.Trajectories;

namespace Sydenor.Backend.Network
{
    /// <summary>
    /// What a multiplayer session needs to know about the ride and the server it joins.
    /// </summary>
    public class NetworkControllerSetting
    {
        public Trajectory Trajectory { get; set; }
        public IRouteMaxSpeed RouteMaxSpeed { get; set; }
        public int RouteId { get; set; }
        public string MpClientAppId { get; set; }
        public string MpEndPointUrl { get; set; }
        public ConnectionLimitationStatus ConnectionLimitation { get; set; }
        public string TrainingSessionId { get; set; }
        public int? ForceMalePresetId { get; set; }
        public int? ForceFemalePresetId { get; set; }
    }
}
