/*
 * Power unit setting, either watts per kilogram or FTP; WattPerKg is zero.
 */
namespace Sydenor.Backend.User.Settings
{
    public enum PowerUnit
    {
        WattPerKg,
        Ftp
    }
}
