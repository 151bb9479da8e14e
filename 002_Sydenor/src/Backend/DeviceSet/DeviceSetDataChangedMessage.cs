namespace Sydenor.Backend.DeviceSet
{
    /// <summary>
    /// Published when the user's device set data has been changed and stored.
    /// </summary>
    public class DeviceSetDataChangedMessage(DeviceSetData data)
    {
        public DeviceSetData Data { get; } = data;
    }
}
