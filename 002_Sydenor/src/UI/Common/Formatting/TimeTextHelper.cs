/*
 * Turns durations into short localized text. It picks the largest unit whose threshold the
 * duration strictly exceeds and passes a whole count of that unit to I18n.
 */
using System;
using Sydenor.Backend.Translation;
using UnityEngine;

namespace Sydenor.UI.Common.Formatting
{
    public static class TimeTextHelper
    {
        /// <summary>
        /// Thresholds are strict, so exactly 7 days falls to the days branch and reads 7. Counts
        /// round to nearest: 50 days gives 1.67, which becomes 2 months. Minutes are floored, so
        /// 59.9 minutes shows 59 and exactly one hour shows 60 minutes.
        /// </summary>
        public static string Abbreviate(this TimeSpan time)
        {
            if (time > TimeSpan.FromDays(30))
            {
                return I18n.Get("TimeToTextAbbreviationMonths", Mathf.RoundToInt((float)time.TotalDays / 30));
            }

            if (time > TimeSpan.FromDays(7))
            {
                return I18n.Get("TimeToTextAbbreviationWeeks", Mathf.RoundToInt((float) time.TotalDays / 7));
            }

            if (time > TimeSpan.FromDays(1))
            {
                return I18n.Get("TimeToTextAbbreviationDays", Mathf.RoundToInt((float) time.TotalDays));
            }

            if (time > TimeSpan.FromHours(1))
            {
                return I18n.Get("TimeToTextAbbreviationHours", Mathf.RoundToInt((float) time.TotalHours));
            }

            return I18n.Get("TimeToTextAbbreviationMinutes", Mathf.FloorToInt((float) time.TotalMinutes));
        }
        
        /// <summary>
        /// Counts round up. For example, 200 seconds exceeds 3 minutes and gives ceil(3.33) = 4
        /// minutes, while exactly 180 seconds stays in seconds and shows 180.
        /// </summary>
        public static string GetApproxDurationText(double durationInSeconds)
        {
            var time = TimeSpan.FromSeconds(durationInSeconds);

            if (time > TimeSpan.FromHours(3))
            {
                return I18n.Get("TimeToTextShortAbbreviationHours", Mathf.CeilToInt((float)time.TotalHours));
            }
            
            if (time > TimeSpan.FromMinutes(3))
            {
                return I18n.Get("TimeToTextShortAbbreviationMinutes", Mathf.CeilToInt((float) time.TotalMinutes));
            }
            
            return I18n.Get("TimeToTextShortAbbreviationSeconds", Mathf.CeilToInt((float) time.TotalSeconds));
        }
    }
}
