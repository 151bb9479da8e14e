/*
 * Carries a change of the companion connection state together with the device details reported for
 * it.
 */
using Sydenor.Backend.Network.SignalR.Hubs.CompApp.Models;

namespace Sydenor.Backend.Network.SignalR.Hubs.CompApp.Messages
{
    public class CompAppConnectionMessage
    {
        public CompAppState Action { get; }
        public CompAppDeviceInfoData DeviceInfo { get; }

        /// <summary>
        /// Both values are stored as given, nulls included.
        /// </summary>
        public CompAppConnectionMessage(CompAppState action, CompAppDeviceInfoData deviceInfo)
        {
            Action = action;
            DeviceInfo = deviceInfo;
        }
    }
}
