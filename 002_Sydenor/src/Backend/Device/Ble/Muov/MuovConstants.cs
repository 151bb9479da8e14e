/*
 * Holds the fixed-point divisors for decoding MUOV bike values and translates device status codes
 * into the app's command response codes.
 */
using Sydenor.Backend.Device.Commands;

namespace Sydenor.Backend.Device.Ble.Muov
{
    /// <summary>
    /// Provides constants
    /// </summary>
    public static class MuovConstants
    {
        /// <summary>
        /// Dividing a raw value by its scale gives the unit. For example, a speed of 2550 / 100
        /// gives 25.5 km/h, and a cadence of 855 / 10 gives 85.5 rpm.
        /// </summary>
        public const double TiltScale = 100.0; // degrees, fixed-point x100
        public const double SteerScale = 100.0; // degrees, fixed-point x100
        public const double SpeedScale = 100.0; // km/h, fixed-point x100
        public const double CadenceScale = 10.0; // rpm, fixed-point x10

        public static CommandResponseCode ToCommandResponseCode(StatusCodeEnum status)
        {
            // Only Success maps to Success. NotFound, SizeMismatch and any unlisted code become
            // UnexpectedResult, while AccessDenied, PermissionDenied and UnspecifiedError become
            // OperationFailed.
            switch (status)
            {
                case StatusCodeEnum.Success: return CommandResponseCode.Success;
                case StatusCodeEnum.NotFound: return CommandResponseCode.UnexpectedResult;
                case StatusCodeEnum.AccessDenied: return CommandResponseCode.OperationFailed;
                case StatusCodeEnum.SizeMismatch: return CommandResponseCode.UnexpectedResult;
                case StatusCodeEnum.PermissionDenied: return CommandResponseCode.OperationFailed;
                case StatusCodeEnum.UnspecifiedError: return CommandResponseCode.OperationFailed;
                default: return CommandResponseCode.UnexpectedResult;
            }
        }
    }
}
