using System;
using Sydenor.Backend.Device.Ble.HwInterface;

namespace Sydenor.Backend.Device.Ble.Wattbike
{
    public static class WattbikeUtils
    {
        /// <summary>
        /// Atom and Proton share one value; any other model throws.
        /// </summary>
        public static byte GetDeviceInfoByteForModel(WattbikeModel model)
        {
            switch (model)
            {
                case WattbikeModel.Atom:
                    return 3;
                case WattbikeModel.Proton:
                    return 3;
                case WattbikeModel.AtomX:
                    return 6;
                default:
                    throw new ArgumentOutOfRangeException("model", $"Unsupported wattbike model {model}");
            }
        }

        /// <summary>
        /// Gets the WattbikeModel for the given BLE service GUID.
        /// </summary>
        /// <param name="serviceGuid">The BLE service GUID to convert.</param>
        /// <returns>The corresponding WattbikeModel.</returns>
        /// <exception cref="ArgumentOutOfRangeException">Thrown when the service GUID is not supported.</exception>
        public static WattbikeModel GetModelForService(Guid serviceGuid)
        {
            if (serviceGuid == BleApi.Services.WattbikeAtom)
            {
                return WattbikeModel.Atom;
            }
            if (serviceGuid == BleApi.Services.WattbikeAtomX)
            {
                return WattbikeModel.AtomX;
            }
            if (serviceGuid == BleApi.Services.WattbikeProton)
            {
                return WattbikeModel.Proton;
            }
            throw new ArgumentOutOfRangeException("serviceGuid", $"Unsupported service guid [{serviceGuid}] - can not be mapped to any of supported Wattbike models.");
        }

        /// <summary>
        /// Checks whether the given service GUID is any of supported Wattbike models.
        /// </summary>
        /// <param name="serviceGuid">The BLE service GUID to check.</param>
        /// <returns><c>true</c> if the service GUID matches a supported Wattbike model, <c>false</c> otherwise.</returns>
        public static bool IsWattbikeService(Guid serviceGuid)
        {
            return serviceGuid == BleApi.Services.WattbikeAtom || serviceGuid == BleApi.Services.WattbikeAtomX || serviceGuid == BleApi.Services.WattbikeProton;
        }

        /// <summary>
        /// Checks whether the given BLE service info represents any of supported Wattbike models.
        /// </summary>
        /// <param name="thiz">The BLE service info to check.</param>
        /// <returns><c>true</c> if the service info represents a supported Wattbike model, <c>false</c> otherwise.</returns>
        public static bool IsWattbikeService(this BleServiceInfo thiz)
        {
            // A null service info maps to Guid.Empty, which matches no model, so the result is
            // false.
            return IsWattbikeService(thiz?.Id ?? Guid.Empty);
        }
    }
}
