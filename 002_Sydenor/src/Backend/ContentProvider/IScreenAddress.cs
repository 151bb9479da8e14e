namespace Sydenor.Backend.ContentProvider
{
    /// <summary>
    /// Address of the app screen. This one do not contain address type. Only absolute address is correct for the representation of the screen.
    /// </summary>
    public interface IScreenAddress : IAddressable
    {
        /// <summary>
        /// Screen addresses are always absolute.
        /// </summary>
        ScreenType ScreenType { get; }
    }
}
