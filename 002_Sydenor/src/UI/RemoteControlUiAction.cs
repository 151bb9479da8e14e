/*
 * Actions a remote control can send to the UI: value changes, four-way navigation, select, back,
 * screenshot and kudos.
 */
namespace Sydenor.UI
{
    public enum RemoteControlUiAction
    {
        Increase,
        Decrease,
        NavigateUp,
        NavigateDown,
        NavigateLeft,
        NavigateRight,
        Select,
        Back,
        Screenshot,
        Kudos
    }
}
