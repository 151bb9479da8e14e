/*
 * Immutable record of one shifter input: its side, the button pressed and the event type.
 */
namespace Sydenor.Backend.Device.Ble.Wattbike;

public class ShifterEvent(ShifterSide side, ShifterButton buttonPressed, ShifterEventType eventType)
{
    public ShifterSide Side { get; } = side;
    public ShifterButton ButtonPressed { get; } = buttonPressed;
    public ShifterEventType EventType { get; } = eventType;
}
