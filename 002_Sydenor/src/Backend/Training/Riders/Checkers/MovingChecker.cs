using System;
using Sydenor.Backend.DeviceSet;

namespace Sydenor.Backend.Training.Riders.Checkers
{
    /// <summary>
    /// Like PedalingChecker, but the rider also counts as moving while it still rolls.
    /// </summary>
    public class MovingChecker : PedalingChecker
    {
        private readonly IRouteRider rider;

        public MovingChecker(IRouteRider rider, DeviceSetManager deviceSetManager, TimeSpan inactiveTime)
            : base(deviceSetManager, inactiveTime)
        {
            this.rider = rider;
        }

        protected override bool IsMoving() => base.IsMoving() || rider?.Speed > 0;
    }
}
