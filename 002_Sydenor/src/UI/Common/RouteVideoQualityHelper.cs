/*
 * Maps a numeric video quality to a badge icon and applies it to an image. SetVideoQualityIcon
 * gets a resource path from GetVideoQualityIcon, hides the image when there is no path, and
 * otherwise loads the sprite and shows it at half its native size.
 */
using UnityEngine;
using PeldaRia.UI;

namespace Sydenor.UI.Common
{
    public static class RouteVideoQualityHelper
    {
        const string IconHD = "Images/Icons/icon-hd";
        const string Icon2k = "Images/Icons/icon-2k";
        const string Icon4k = "Images/Icons/icon-4k";

        public static void SetVideoQualityIcon(int videoQuality, UIImage videoQualityIcon)
        {
            string qualityInfoImgPath = GetVideoQualityIcon(videoQuality);

            if (qualityInfoImgPath == null)
            {
                videoQualityIcon.Hidden = true;
            }
            else
            {
                videoQualityIcon.Hidden = false;
                videoQualityIcon.Sprite = Resources.Load<Sprite>(qualityInfoImgPath);
                videoQualityIcon.Size = videoQualityIcon.NativeSize / 2;
            }
        }

        /// <summary>
        /// Below 1080 there is no icon, exactly 1080 gives HD, 1081 to 1440 gives 2k and anything
        /// above 1440 gives 4k; for example 1440 maps to 2k and 2160 maps to 4k.
        /// </summary>
        static string GetVideoQualityIcon(int quality)
        {
            if (quality < 1080)
            {
                return null;
            }
            if (quality > 1440)
            {
                return Icon4k;
            }
            if (quality > 1080)
            {
                return Icon2k;
            }

            return IconHD;
        }
    }
}
