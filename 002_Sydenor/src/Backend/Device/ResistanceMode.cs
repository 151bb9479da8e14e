/*
 * Device resistance mode; None is zero, so it is the default value.
 */
namespace Sydenor.Backend.Device
{
    public enum ResistanceMode
    {
        None = 0,
        Erg = 1,
        Sim = 2
    }
}
