// Stand-in for the Zwift device's message type byte: the service's comments give FF (auth challenge, also the header of the auth reply it writes), 37 (buttons) and 42, read here as hex like the FF; the trainer and ride-pad codes are not in the program, so they lie outside the byte range and never match.
namespace Sydenor.Backend.Device.Ble.Zwift
{
    public enum ZwiftBarAsyncAddressCharacteristicValues
    {
        ButtonPress = 0x37,
        Unknown42 = 0x42,
        AuthenticationChallenge = 0xFF,
        Trainer = 0x100,
        RidePad
    }
}
