namespace Sydenor.Backend.Common.ScreenSystem
{
    /// <summary>
    /// The way how the screen shows it's content
    /// 
    /// XS Extra small layout
    /// S Smaller layout
    /// M Default layout
    /// L Large layout
    /// XL Extra large layout
    /// </summary>
    public enum ScalingModifier
    {
        /// <summary>
        /// Values rise with layout size, so sizes can be compared numerically.
        /// </summary>
        XS = 0,
        S = 1,
        M = 2,
        L = 3,
        XL = 4 
    }
}
