namespace Sydenor.Backend.Device.Ant.BikePower.Ctf
{
    /// <summary>
    /// The fields of one CTF main data page: the crank revolution count, the slope in 1/10 Nm/Hz,
    /// the time of the last crank event in 1/2000 s and the torque tick count at that time. The
    /// counters roll over (count at 256, time and ticks at 65536).
    /// </summary>
    public readonly record struct CrankTorqueFrequency(byte UpdateEventCount, ushort Slope, ushort TimeStamp, ushort TorqueTicksStamp);
}
