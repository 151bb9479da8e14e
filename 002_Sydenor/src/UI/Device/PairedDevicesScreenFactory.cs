/*
 * Builds the paired devices screen from the cycling screen type and applies the first-ride flag
 * and optional save callback before returning it as a BaseScreen.
 */
using Sydenor.UI.Device.Cycling;
using Sydenor.UI.Common.Screens;
using System;

namespace Sydenor.UI.Device
{
    /// <summary>
    /// Actual factory for Cycling version.
    /// </summary>
    public static class PairedDevicesScreenFactory
    {
        public static BaseScreen CreateScreen(Action onSaveAction = null, bool firstRide = false)
        {
            var toReturn = CyclingPairedDevicesScreenBase.CreateScreen();
            toReturn.SetFirstRide(firstRide);
            toReturn.SetOnSaveAction(onSaveAction);
            return toReturn;
        }
    }
}
