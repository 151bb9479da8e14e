/*
 * Settings a classic trainer can expose: resistance level or wheel size.
 */
namespace Sydenor.UI.Device.ClassicTrainers
{
    public enum TrainerFeatureType
    {
        ResistanceLevel,
        WheelSize
    }
}
