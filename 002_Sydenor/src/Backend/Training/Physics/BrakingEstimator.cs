using System;
using Sydenor.Backend.Training.Route;

namespace Sydenor.Backend.Training.Physics
{
    /// <summary>
    /// Tells the rider ahead of time when the route's max speed will force a braking and when a
    /// braking will end. EventTime is the time (s) until the event for WillStartBraking and
    /// WillStopBraking, and the time since it began for Braking and HasStoppedBraking.
    /// </summary>
    public class BrakingEstimator
    {
        public enum BrakingEvent
        {
            None,
            WillStartBraking,
            Braking,
            WillStopBraking,
            HasStoppedBraking
        }

        // How far ahead the route is checked, in seconds of riding at the current speed.
        public const double LookAheadTime = 3;
        // How long the end of a braking is still told.
        public const double HasStoppedDuration = 2;
        private const double Step = 1;

        private readonly IRouteMaxSpeed routeMaxSpeed;
        private double brakingStartTime = double.NaN;
        private double brakingStopTime = double.NaN;

        public BrakingEstimator(IRouteMaxSpeed routeMaxSpeed)
        {
            this.routeMaxSpeed = routeMaxSpeed;
        }

        public BrakingEvent Event { get; private set; }
        public double EventTime { get; private set; }

        public void Update(double time, double distance, double speed, bool isBraking)
        {
            if (routeMaxSpeed == null)
            {
                Set(BrakingEvent.None, 0);
                return;
            }

            if (isBraking)
            {
                if (double.IsNaN(brakingStartTime))
                    brakingStartTime = time;
                brakingStopTime = double.NaN;
                var free = FindAhead(distance, speed, maxSpeed => maxSpeed > speed);
                if (free.HasValue)
                    Set(BrakingEvent.WillStopBraking, free.Value);
                else
                    Set(BrakingEvent.Braking, time - brakingStartTime);
                return;
            }

            if (!double.IsNaN(brakingStartTime))
            {
                brakingStartTime = double.NaN;
                brakingStopTime = time;
            }

            var brake = FindAhead(distance, speed, maxSpeed => maxSpeed < speed);
            if (brake.HasValue)
                Set(BrakingEvent.WillStartBraking, brake.Value);
            else if (!double.IsNaN(brakingStopTime) && time - brakingStopTime < HasStoppedDuration)
                Set(BrakingEvent.HasStoppedBraking, time - brakingStopTime);
            else
                Set(BrakingEvent.None, 0);
        }

        /// <summary>
        /// Seconds until the first place ahead (within the look-ahead) where the max speed meets
        /// the condition; null when there is none or the rider stands.
        /// </summary>
        private double? FindAhead(double distance, double speed, Func<double, bool> condition)
        {
            if (speed <= 0)
                return null;
            var range = speed * LookAheadTime;
            for (double ahead = Step; ahead <= range; ahead += Step)
            {
                if (condition(routeMaxSpeed.GetMaxSpeedAtDistance(distance + ahead)))
                    return ahead / speed;
            }

            return null;
        }

        private void Set(BrakingEvent brakingEvent, double eventTime)
        {
            Event = brakingEvent;
            EventTime = eventTime;
        }
    }
}
