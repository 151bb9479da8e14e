/*
 * Connection states shown by a status bar indicator.
 */
namespace Sydenor.UI.StatusBar
{
    public enum IndicatorViewStatus
    {
        Connected,
        Connecting,
        Disconnected
    }
}
