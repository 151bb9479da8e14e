/*
 * String constants for route flags, with the short values ar, hd and 2k.
 */
namespace Sydenor.Backend.Route.Model
{
    public static class RouteFlags
    {
        public const string Ar = "ar";
        public const string Hd = "hd";
        public const string K2 = "2k";
    }
}
