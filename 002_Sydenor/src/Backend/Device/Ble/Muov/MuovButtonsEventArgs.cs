/*
 * Holds the left and right button states as MuovButtonStatus values, fixed at construction and
 * exposed read-only without validation.
 */
namespace Sydenor.Backend.Device.Ble.Muov
{
    /// <summary>
    /// Button Event args
    /// </summary>
    public class MuovButtonsEventArgs
    {
        public MuovButtonStatus LeftButtons { get; }
        
        public MuovButtonStatus RightButtons { get; }
        
        public MuovButtonsEventArgs(MuovButtonStatus leftButtons, MuovButtonStatus rightButtons)
        {
            this.LeftButtons = leftButtons;
            this.RightButtons = rightButtons;
        }
    }
}
