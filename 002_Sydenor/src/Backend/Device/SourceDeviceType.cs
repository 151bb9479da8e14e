namespace Sydenor.Backend.Device
{
    /// <summary>
    /// What a sample source is built from.
    /// </summary>
    public enum SourceDeviceType
    {
        SimpleDevice,
        BikeDeviceSet,
        RunDeviceSet,
        ClassicTrainer,
        ResistanceController,
        RemoteControlController,
        DistributedSystem
    }
}
