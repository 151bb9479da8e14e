using Sydenor.Backend.Device.Shifting;

namespace Sydenor.UI.Training.Shifting
{
    /// <summary>
    /// A panel that shows the current virtual gear.
    /// </summary>
    public interface IShiftingView
    {
        bool Active { get; set; }

        void SetGear(VirtualGear newGear);

        void SetGearAnimated(VirtualGear newGear, VirtualGear oldGear);
    }
}
