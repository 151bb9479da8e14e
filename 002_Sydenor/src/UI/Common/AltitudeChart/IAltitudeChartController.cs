using System;
using PeldaRia.Utils.Units;

namespace Sydenor.UI.Common.AltitudeChart
{
    /// <summary>
    /// What an altitude chart view reads from its controller.
    /// </summary>
    public interface IAltitudeChartController
    {
        UnitSystem UnitSystem { get; set; }

        bool SpectatorMode { get; set; }

        Action<string> RiderPinClickedAction { get; set; }
    }
}
