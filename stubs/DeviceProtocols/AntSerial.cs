// Stand-in for the ANT USB serial driver's error codes: the driver is not in the program, so no code is named.
namespace Sydenor.Backend.Device.Ant.HwInterface
{
    public enum SerialErrorCode
    {
    }
}
