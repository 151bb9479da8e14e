namespace Sydenor.Backend.Training.GroupRide
{
    /// <summary>
    /// How a group ride's magnet treats the rider now: TimeGap is the time (s) the rider is behind
    /// the leader (negative when ahead), ForceReductionCoefficient scales the forces the rider
    /// rides against (below 1 helps, above 1 holds back), RealityLevel is that scale in percent.
    /// </summary>
    public class GroupRideReality
    {
        public GroupRideReality(double timeGap, double forceReductionCoefficient)
        {
            TimeGap = timeGap;
            ForceReductionCoefficient = forceReductionCoefficient;
        }

        public double TimeGap { get; }
        public double ForceReductionCoefficient { get; }
        public double RealityLevel => ForceReductionCoefficient * 100;

        public static GroupRideReality CreateDefault() => new(0, 1);
    }
}
