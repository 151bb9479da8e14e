/*
 * Displayed data attributes with explicit ids. Zone, FTP, WKG and slope sit at 2000 to 2004, apart
 * from the low ids 0 to 4 and Distance at 12.
 */
namespace Sydenor.UI.Device
{
    public enum UiSydenorAttribute
    {
        None = 0,
        HeartRate = 1,
        Cadence = 2,
        Speed = 3,
        Power = 4,
        PowerZone = 2000,
        HeartRateZone = 2001,
        Ftp = 2002,
        WKG = 2003,
        Slope = 2004,
        Distance = 12,
    }
}
