/*
 * Modes and difficulty levels for ETA riders; the difficulty enum also includes Off.
 */
namespace Sydenor.Backend.Training.Riders
{
    public enum EtaRidersMode
    {
        Domestic,
        Challenger,
        Friend,
        GateRacer,
        Tactician
    }

    public enum EtaRidersDifficulty
    {
        Easy,
        Normal,
        Hard,
        Off
    }
}
