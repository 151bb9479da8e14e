using System;

namespace Sydenor.Backend.DeviceSet
{
    /// <summary>
    /// A chainring and sprocket by their teeth; gears order by their ratio, so two gears of one
    /// ratio count as the same gear.
    /// </summary>
    [Serializable]
    public class GearData : IComparable<GearData>
    {
        public int Front;
        public int Rear;

        public double Ratio => Rear == 0 ? 0 : (double)Front / Rear;

        public int CompareTo(GearData other) => other == null ? 1 : Ratio.CompareTo(other.Ratio);
    }
}
