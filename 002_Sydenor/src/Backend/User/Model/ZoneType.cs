/*
 * Kinds of training zones; Unknown is zero, so it is the default value.
 */
namespace Sydenor.Backend.User.Model
{
    public enum ZoneType
    {
        
        Unknown         = 0,
        Power           = 1,
        HeartRate       = 2,
    }
}
