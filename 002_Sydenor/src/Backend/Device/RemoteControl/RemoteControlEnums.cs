/*
 * Commands a remote control can send, and the kinds of remote control hardware.
 */
namespace Sydenor.Backend.Device.RemoteControl
{
    public enum RemoteControlCommandType
    {
        None = 0,
        Increase = 1,
        Decrease = 2,

        NavigateLeft = 3,
        NavigateRight = 4,
        NavigateUp = 5,
        NavigateDown = 6,
        BackAction = 7,
        SelectAction = 8,
        Screenshot = 9,
        Kudos = 10,
    }

    public enum RemoteControlType
    {
        /// <summary>
        /// Later members number upward from 0, so ZwiftClick is 1 and CycplusBc2 is 5.
        /// </summary>
        Generic = 0,
        ZwiftClick,
        ZwiftRide, 
        WahooShiftButtons,
        EliteSquareButtons,
        CycplusBc2,
    }
}
