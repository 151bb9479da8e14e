using System;
using Sydenor.Backend.Device;
using Sydenor.Backend.Multiplayer;
using Sydenor.Backend.Training.GroupRide;
using Sydenor.Backend.Training.Riders.Settings;

namespace Sydenor.Backend.Training.Riders
{
    /// <summary>
    /// The user's rider on a route, driven by the power of the user's devices. A jump of the route
    /// distance or a change of the reality level is told through the actions and marks the ride
    /// as modified.
    /// </summary>
    public class RouteRider : BaseRouteRider, IMultiplayerRider
    {
        private readonly ISampleSource source;
        private double realityLevel = 1;

        public RouteRider(RiderSettings settings, ISampleSource source, int id, string username, double ftp) : base(settings, id)
        {
            this.source = source;
            Username = username;
            Ftp = ftp;
        }

        public event Action<RouteDistanceModifiedData> RouteDistanceModifiedAction;
        public event Action RealityLevelModifiedAction;

        public override string NameShort => Username;
        public override string NameLong => Username;
        public bool RouteDistanceModified { get; private set; }
        public bool RealityLevelModified { get; private set; }
        public bool ReconnectedToEvent { get; set; }

        /// <summary>Set by a group ride's magnet; null outside one.</summary>
        public GroupRideReality RideReality { get; set; }

        protected override double ForceReduction => RideReality?.ForceReductionCoefficient > 0 ? RideReality.ForceReductionCoefficient : 1;

        // The group ride's power saving is read from these samples.
        protected override void OnSample()
        {
            if (RideReality != null)
                AddSample(SydenorAttribute.RealityLevel, RideReality.RealityLevel / 100);
        }

        public double RealityLevel
        {
            get => realityLevel;
            set
            {
                if (realityLevel == value)
                    return;
                realityLevel = value;
                RealityLevelModified = true;
                RealityLevelModifiedAction?.Invoke();
            }
        }

        public override bool SupportAttribute(SydenorAttribute attribute) =>
            attribute == SydenorAttribute.RealityLevel || !double.IsNaN(GetCurrentValue(attribute));

        public override double GetCurrentValue(SydenorAttribute attribute) => attribute switch
        {
            SydenorAttribute.RealityLevel => RealityLevel,
            SydenorAttribute.Cadence or SydenorAttribute.HeartRate => source?.CurrentValue(attribute)?.Value ?? double.NaN,
            _ => base.GetCurrentValue(attribute)
        };

        protected override double GetPower() => source?.CurrentValue(SydenorAttribute.Power)?.Value ?? 0;

        protected override void OnRouteDistanceJump(double oldDistance, double newDistance)
        {
            RouteDistanceModified = true;
            RouteDistanceModifiedAction?.Invoke(new RouteDistanceModifiedData(oldDistance, newDistance));
        }
    }
}
