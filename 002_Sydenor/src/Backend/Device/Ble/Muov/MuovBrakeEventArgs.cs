/*
 * Holds one left and one right brake percentage as bytes, set once in the constructor and
 * read-only afterwards.
 */
namespace Sydenor.Backend.Device.Ble.Muov
{
    /// <summary>
    /// Brake Event args
    /// </summary>
    public class MuovBrakeEventArgs
    {
        public byte LeftPercent { get; }
        
        public byte RightPercent { get; }
        
        public MuovBrakeEventArgs(byte leftPercent, byte rightPercent)
        {
            this.LeftPercent = leftPercent;
            this.RightPercent = rightPercent;
        }
    }
}
