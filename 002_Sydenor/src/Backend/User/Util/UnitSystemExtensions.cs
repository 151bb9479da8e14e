/*
 * Maps the server's unit systems value to the app's: Imperial becomes English, and every other
 * value becomes Metric.
 */
using ArApp.Bff.Model;
using PeldaRia.Utils.Units;

namespace Sydenor.Backend.User.Util
{
    public static class UnitSystemExtensions
    {
        public static UnitSystem ToSydenorUnitSystem(this UnitSystems unitSystem) =>
            unitSystem == UnitSystems.Imperial ? UnitSystem.English : UnitSystem.Metric;
    }
}
