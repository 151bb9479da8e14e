using System;
using System.Globalization;

namespace Sydenor.Backend.Career
{
    /// <summary>
    /// Rounding and display formats of experience and career dates.
    /// </summary>
    public static class CareerHelper
    {
        public static int RoundExperience(this double experience) => (int)Math.Round(experience, MidpointRounding.AwayFromZero);

        public static string FormatExperience(int experience) => experience.ToString("N0", CultureInfo.CurrentCulture);

        public static string FormatDate(DateTime date) => date.ToString("d", CultureInfo.CurrentCulture);
    }
}
