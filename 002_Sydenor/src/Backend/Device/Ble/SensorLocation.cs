namespace Sydenor.Backend.Device.Ble
{
    /// <summary>
    /// Where a speed, cadence or power sensor sits; the values are those of the Sensor Location
    /// characteristic (0x2A5D).
    /// </summary>
    public enum SensorLocation : byte
    {
        Other = 0,
        TopOfShoe = 1,
        InShoe = 2,
        Hip = 3,
        FrontWheel = 4,
        LeftCrank = 5,
        RightCrank = 6,
        LeftPedal = 7,
        RightPedal = 8,
        FrontHub = 9,
        RearDropout = 10,
        Chainstay = 11,
        RearWheel = 12,
        RearHub = 13,
        Chest = 14,
        Spider = 15,
        ChainRing = 16,
    }
}
