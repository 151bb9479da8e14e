using System;
using UnityEngine;

namespace Sydenor.Backend.Route.PacePartner
{
    public static class PacePartnerHelper
    {
        public const float WkgStep = 0.1f;
        public const float WkgMin = 1f;
        public const float WkgMax = 5.5f;
        private const float BasePacePartnerEffortFtpMultiplier = 1.1f;

        public const double MinimumSlopeForOutOfRangeAdjustment = -0.01;
        public const float AdjustDownTimeDistance = 0.9f;
        public const float AdjustBackTimeDistance = 0.9f;
        public const float TimeOutOfRangeNeededToAdjust = 1f;
        public const float IgnoreAdjustmentForTimeAfterSwitch = 1.2f;
        public const float StartupPowerRampDuration = 5f;
        public const float PowerNoiseFrequency = 0.01f;
        public const float PowerNoiseAmplitude = 0.05f;
        public const double HighSpeedThreshold = 17.22;
        private const double GearRatioMax = 5.49;
        private const double CadenceMax = 100;
        public const double MaxPacePartnerAllowedSpeed = 19.1784;

        /// <summary>
        /// Calculates the default pace partner WKG based on the user's FTP and weight.
        /// </summary>
        /// <param name="userFtp">The user's FTP in watts.</param>
        /// <param name="userWeight">The user's weight in kilograms.</param>
        /// <returns>The calculated WKG value rounded to one decimal place.</returns>
        public static float GetPacePartnerDefaultWkg(float userFtp, float userWeight)
        {
            // A zero weight is rejected because it would divide by zero.
            if (userWeight <= 0f)            {
                throw new ArgumentOutOfRangeException(nameof(userWeight), "User weight must be greater than zero.");
            }
            // Example: an FTP of 250 W and a weight of 75 kg give 3.333 × 1.1 = 3.6667, which
            // rounds to 3.7. The result is not clamped to WkgMin or WkgMax.
            return MathF.Round((userFtp / userWeight) * BasePacePartnerEffortFtpMultiplier, 1);
        }
    }
}
