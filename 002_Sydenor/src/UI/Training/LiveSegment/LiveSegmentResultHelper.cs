/*
 * Formats the gap between two times as a signed string.
 */
using System;
using PeldaRia.Utils.Formatters;

namespace Sydenor.UI.Training.LiveSegment {
    public class LiveSegmentResultHelper {
        public static string GetDifferenceTime(double time, double competitorTime, TimeFormat timeFormat) {
            if (double.IsNaN(competitorTime) || double.IsNaN(time)) {
                // No comparison string is produced when either time is missing.
                return null;
            }

            double difference = time - competitorTime;
            
            string formattedDifference = TimeFormatter.Format(Math.Abs(difference), timeFormat);
            
            // For example, 125 s against 130 s gives a difference of -5, so the result is "-" and
            // the formatted 5 s; a gap of zero gets a "+".
            string result = difference < 0 ? "-" + formattedDifference : "+" + formattedDifference; 

            return result;
        }
    }
}
