namespace Sydenor.Backend.Device.Ble.HeartRate
{
    /// <summary>
    /// Where a heart rate sensor sits; the values are those of the Body Sensor Location
    /// characteristic (0x2A38).
    /// </summary>
    public enum BodySensorLocation : byte
    {
        Other = 0,
        Chest = 1,
        Wrist = 2,
        Finger = 3,
        Hand = 4,
        EarLobe = 5,
        Foot = 6,
    }
}
