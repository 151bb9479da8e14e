/*
 * Reasons for a wrong device state; only a failure to read capabilities is named.
 */
namespace Sydenor.Backend.Device.Messages
{
    public enum WrongStateType
    {
        Unspecified = 0,
        UnableToGetCapabilitiesCorrect = 1
    }
}
