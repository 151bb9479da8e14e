/*
 * Trainer kinds a networked rider can report, with Unknown first.
 */
namespace Sydenor.Backend.Training.Riders
{
    public enum NetRiderTrainerType
    {
        Unknown,
        SmartTrainer,
        PowerMeter,
        Classic
    }
}
