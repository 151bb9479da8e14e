/*
 * Empty marker published each time the coins view receives a new balance.
 */
namespace Sydenor.UI.StatusBar
{
    public class CoinsViewRefreshedMessage
    {
    }
}
