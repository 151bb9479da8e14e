/*
 * Static, writable flag DebugVideoPlayers, which starts as false.
 */
namespace PeldaRia.Configurations
{
    public static class Config
    {
        public static bool DebugVideoPlayers = false;
    }
}
