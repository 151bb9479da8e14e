/*
 * Makes platform-independent decisions for the player. It derives display parameters from a frame
 * provider's size, and it chooses a hardware device type by asking FFmpeg which types exist and
 * matching them against the platform helper whose flag is set. It also classifies exceptions as
 * hardware-related or as open timeouts. Platform flags are tested in the order Windows, Apple,
 * Android, and the first one that is true decides.
 */
using System;
using System.Collections.Generic;
using NLog;
using PeldaRia.Configurations;
using PeldaRia.Logging;
using PeldaRia.Video.FFmpeg;
using FFmpeg.AutoGen;
using UnityEngine;
using UnityEngine.Rendering;
using ThreadPriority = UnityEngine.ThreadPriority;

namespace PeldaRia.Video.SXPlayer
{
    public static class SXPlayerHelper
    {
        private static readonly ILogger Log = SydenorLogger.GetLogger();
        
        /// <summary>
        /// The three tables are parallel: entry i of TextureWidths selects entry i of
        /// VideoResolutions and of Displacements, so they must keep the same length and order.
        /// </summary>
        private static readonly int[] TextureWidths = { 844, 1264, 1688, 2528, 3372 };
        private static readonly Vector2Int[] VideoResolutions = { new (638, 360), new (960, 540), new (1280, 720), new (1920, 1080), new (2560, 1440) };
        private static readonly int[] Displacements = { 18, 32, 40, 64, 128};
        
        /// <summary>
        /// Gates only the extra logging below, which is written at Info level even though the gate
        /// requires Debug to be enabled.
        /// </summary>
        private static bool Debug => Config.DebugVideoPlayers && Log.IsDebugEnabled;
        
        public static SXPlayerVideoParameters GetVideoParameters(FrameProvider frameProvider)
        {
            var parameters = new SXPlayerVideoParameters();
            parameters.TextureResolution = frameProvider.FrameSize;
            parameters.VideoResolution = frameProvider.FrameSize;
            parameters.NeedsFlip = frameProvider.NeedsFlip;
            parameters.NeedsRotation180 = frameProvider.NeedsRotation180;
            var frameSizeX = frameProvider.FrameSize.x;
            // A frame width within 9 pixels of a table width matches, since the test is strictly
            // less than 10. Example: width 1690 differs from 1688 by 2, so VideoResolution becomes
            // 1280x720 and Displacement 40. Width 1678 differs by 10 and matches nothing, leaving
            // VideoResolution equal to FrameSize, Displacement 0 and HasOpticalFlow false.
            var threshold = 10;
            for (var i = 0; i < TextureWidths.Length; i++)
            {
                if (Math.Abs(frameSizeX - TextureWidths[i]) < threshold)
                {
                    parameters.VideoResolution = VideoResolutions[i];
                    parameters.Displacement = Displacements[i];
                    break;
                }
            }
            return parameters;
        }
        
        public static AVHWDeviceType GetPreferredHWDeviceType()
        {
            var hwDeviceTypes = new List<AVHWDeviceType>();
            var type = AVHWDeviceType.AV_HWDEVICE_TYPE_NONE;
            // av_hwdevice_iterate_types returns the type after the one passed and NONE after the
            // last, so starting from NONE walks the whole list once.
            while ((type = ffmpeg.av_hwdevice_iterate_types(type)) != AVHWDeviceType.AV_HWDEVICE_TYPE_NONE)
            {
                hwDeviceTypes.Add(type);
                if (Debug)
                {
                    Log.Info("Available hardware decoder: " + Enum.GetName(typeof(AVHWDeviceType), type));
                }
            }

            if (hwDeviceTypes.Count == 0)
            {
                if (Debug)
                    Log.Info("No hardware decoder available.");
                return AVHWDeviceType.AV_HWDEVICE_TYPE_NONE;
            }

            // If the platform's preferred type is missing, the method falls through to NONE; no
            // other available type is tried as a fallback.
            if (SXPlayerWinHelper.IsWin)
            {
                if (hwDeviceTypes.Contains(SXPlayerWinHelper.SupportedHWDeviceType))
                {
                    return SXPlayerWinHelper.SupportedHWDeviceType;
                }
                if (Debug)
                {
                    Log.Info($"Preferred hardware decoder for Windows platforms is not available.");
                }
            }
            else if (SXPlayerAppleHelper.IsApple)
            {
                if (hwDeviceTypes.Contains(SXPlayerAppleHelper.SupportedHWDeviceType))
                {
                    return SXPlayerAppleHelper.SupportedHWDeviceType;
                }
                if (Debug)
                {
                    Log.Info($"Preferred hardware decoder for Apple platforms is not available.");
                }
            }
            else if (SXPlayerAndroidHelper.IsAndroid)
            {
                if (hwDeviceTypes.Contains(SXPlayerAndroidHelper.SupportedHWDeviceType))
                {
                    return SXPlayerAndroidHelper.SupportedHWDeviceType;
                }
                if (Debug)
                {
                    Log.Info($"Preferred hardware decoder for Android platforms is not available.");
                }
            }
            
            return AVHWDeviceType.AV_HWDEVICE_TYPE_NONE;
        }
        
        public static HWDeviceRelated GetHWDeviceRelated(Exception ex)
        {
            // Plugin exceptions and unsupported-acceleration exceptions always count as
            // hardware-related, and an FFmpegException carries its own verdict. Anything else,
            // including null, yields Unknown.
            if (ex is NativePluginException || ex is HardwareAccelerationNotSupportedException)
            {
                return HWDeviceRelated.Yes;
            }
            if (ex is FFmpegException ffEx)
            {
                return ffEx.HWDeviceRelated;
            }

            return HWDeviceRelated.Unknown;
        }
        
        public static bool IsVideoOpenTimeoutException(Exception ex)
        {
            if (ex is FFmpegException ffEx)
            {
                // FFmpeg reports system errors as negated errno values, and ETIMEDOUT differs
                // between platform C libraries, so the compared code depends on which platform
                // flag is set. Exceptions that are not FFmpegException always give false.
                if (SXPlayerWinHelper.IsWin)
                {
                    return ffEx.Error == -138; // ETIMEDOUT
                }
                if (SXPlayerAppleHelper.IsApple)
                {
                    return ffEx.Error == -60; // ETIMEDOUT
                }
                if (SXPlayerAndroidHelper.IsAndroid)
                {
                    return ffEx.Error == -110; // ETIMEDOUT
                }
            }

            return false;
        }
    }
}
