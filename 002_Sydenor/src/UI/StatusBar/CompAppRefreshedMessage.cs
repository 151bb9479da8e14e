/*
 * Empty marker published once the connection status controller has finished its Start.
 */
namespace Sydenor.UI.StatusBar
{
    public class CompAppRefreshedMessage
    {
    }
}
