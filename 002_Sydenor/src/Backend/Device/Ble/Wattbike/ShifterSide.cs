/*
 * Names the two sides a shifter can be on.
 */
namespace Sydenor.Backend.Device.Ble.Wattbike;

public enum ShifterSide
{
    Left,
    Right
}
