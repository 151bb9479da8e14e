/*
 * Says whether a power measurement is force-based or torque-based, with the values 0 and 1.
 */
namespace Sydenor.Backend.Device.Ble.CyclingPower
{
    public enum SenorMeasurementContext
    {
        ForceBased = 0,
        TorqueBased = 1
    }
}
