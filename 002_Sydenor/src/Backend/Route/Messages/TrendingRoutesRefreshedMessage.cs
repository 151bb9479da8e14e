/*
 * Holds no data; only its type tells receivers what happened.
 */
namespace Sydenor.Backend.Route.Messages
{
    public class TrendingRoutesRefreshedMessage
    {
        
    }
}
