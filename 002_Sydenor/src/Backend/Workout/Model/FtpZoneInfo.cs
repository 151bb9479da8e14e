/*
 * Describes one power zone of the user (upper percent threshold, colour and name) and maps a
 * workout segment's target to the zone that contains it. The constructor taking a profile manager
 * stores it in a static field shared by every instance. GetSegmentZone and
 * GetAllUserPowerZoneItems read that field, so an instance must have been built with the manager
 * before either is called.
 */
using System;
using System.Linq;
using Sydenor.Backend.User;
using Sydenor.Backend.User.Model;
using Sydenor.Backend.Utils;
using UnityEngine;

namespace Sydenor.Backend.Workout.Model
{
    public class FtpZoneInfo
    {
        private static IUserProfileManager userProfileManager;
        public int Threshold { get; }
        public Color Color { get; }
        public string Name { get; }

        public FtpZoneInfo(IUserProfileManager manager)
        {
            userProfileManager = manager;
        }

        public FtpZoneInfo(IUserZoneItem userZone)
        {
            if (userZone == null) throw new ArgumentNullException(nameof(userZone));
            Threshold = (int)userZone.PercentMax;
            Color = ColorUtils.FromHex(userZone.Color);
            Name = userZone.Name;
        }

        public static FtpZoneInfo GetSegmentZone(double value, float ftp, double weight, SegmentType workoutType)
        {
            var segmentValueInWatts = WorkoutExtensions.ConvertWorkoutUnitsToWatts(workoutType, value, weight, ftp);
            // The target becomes a whole percent of FTP; for example, 250 W at an FTP of 200 gives
            // 125.
            var percentage = Mathf.RoundToInt(segmentValueInWatts / ftp * 100f);

            var allPowerZones = GetAllUserPowerZoneItems();
            
            if (allPowerZones != null && allPowerZones.Any())
            {
                // Bounds are inclusive and zones are tried in array order, so where zones overlap
                // the first listed zone wins. A percentage that falls in no zone, or an empty zone
                // list, yields null.
                var matchingZone = allPowerZones.FirstOrDefault(zone => percentage >= zone.PercentMin && percentage <= zone.PercentMax);
                if (matchingZone != null)
                {
                    return new FtpZoneInfo(matchingZone);
                }
            }

            return null;
        }

        public static IUserZoneItem[] GetAllUserPowerZoneItems()
        {
            return userProfileManager.GetUserZones()?.GetZone(ZoneType.Power)?.Items;
        }

        // creates array for gradient
        public Color32[] CreateGradientArray(int height, int size, byte alphaLower, byte alphaUpper)
        {
            if (height > size)
            {
                height = size;
            }

            // Entries from height onward keep the default Color32, which is fully transparent.
            var result = new Color32[size];

            var baseColor = (Color32)Color;

            // Alpha runs from alphaLower toward alphaUpper without reaching it; for example,
            // height 4 with alphas 0 to 200 gives 0, 50, 100 and 150.
            for (var i = 0; i < height; i++)
            {
                result[i] = new Color32(
                    baseColor.r,
                    baseColor.g,
                    baseColor.b,
                    (byte)Mathf.Lerp(alphaLower, alphaUpper, i / (float)height)
                );
            }

            return result;
        }
    }
}
