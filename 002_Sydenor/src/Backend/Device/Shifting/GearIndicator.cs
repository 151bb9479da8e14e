namespace Sydenor.Backend.Device.Shifting
{
    /// <summary>
    /// The gear a trainer shows: a chainring (front) and a sprocket (rear) index. A one-index gear is
    /// a rear gear on a single chainring. Two indicators are equal when both indexes are.
    /// </summary>
    public record GearIndicator(int FrontGearIndex, int RearGearIndex)
    {
        public GearIndicator(int index) : this(0, index)
        {
        }

        public int Index => RearGearIndex;
    }
}
