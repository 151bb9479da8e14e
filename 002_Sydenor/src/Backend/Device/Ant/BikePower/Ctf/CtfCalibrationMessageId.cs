namespace Sydenor.Backend.Device.Ant.BikePower.Ctf
{
    /// <summary>
    /// CTF message kind in byte 2 of a CTF calibration page; the value is the hex number in the name.
    /// </summary>
    public enum CtfCalibrationMessageId : byte
    {
        Offset0X01 = 0x01
    }
}
