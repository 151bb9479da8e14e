// Stand-in for the Zwift device's message type byte: the service's comments give FF (auth challenge, also the header of the auth reply it writes), 37 (buttons) and 42, read here as hex like the FF; the trainer and ride-pad codes are not in the program, so the stand-ins use their own, two of the type bytes the service takes as a live device's (ZwiftService.KnownZwiftMessageTypes: 3, 35) that no code above names.
namespace Sydenor.Backend.Device.Ble.Zwift
{
    public enum ZwiftBarAsyncAddressCharacteristicValues
    {
        ButtonPress = 0x37,
        Unknown42 = 0x42,
        AuthenticationChallenge = 0xFF,
        Trainer = 3,
        RidePad = 35
    }
}
