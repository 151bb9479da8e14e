/*
 * Reports which optional media features the running system supports. FFmpeg is always reported as
 * supported. Lottie counts as supported unless the process runs on ARM Windows. That case is
 * detected by asking kernel32's IsWow64Process2 for the native machine type and matching it
 * against four ARM image-file machine constants. Any failure during the check is logged and
 * treated as unsupported.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using NLog;
using PeldaRia.Logging;
using UnityEngine;

namespace Sydenor.UI.Utils
{
    public static class SystemSupportHelper
    {
        private static readonly ILogger Log = SydenorLogger.GetLogger();
        private const ushort ImageFileMachineARM =  0x01c0;
        private const ushort ImageFileMachineThumb =0x01c2;
        private const ushort ImageFileMachineARMNT =  0x01c4;
        private const ushort ImageFileMachineARM64 = 0xAA64;

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool IsWow64Process2(IntPtr hProcess, out ushort pProcessMachine, out ushort pNativeMachine);
        
        public static bool IsFFmpegSupported => true;

        public static bool IsLottieSupported => CheckLottieSupport();

        private static bool CheckLottieSupport()
        {
            try
            {
                return !IsWindowsArm();
            }
            catch (Exception ex)
            {
                Log.Warn(ex, "Lottie support detection failed: " + ex.Message);
            }
            return false;
        }

        /// <summary>
        /// Takes the first run of digits in the operating system string, so "Mac OS X 10.15" gives
        /// 10; if no digits are found, parsing fails, a warning is logged and 0 is returned.
        /// </summary>
        private static int ReadOSXSystemVersion()
        {
            var systemVersion = 0;
            try
            {
                var systemMatch = Regex.Match(SystemInfo.operatingSystem ?? string.Empty, @"\b(\d+)");
                systemVersion = int.Parse(systemMatch.Groups[1].Value);
            }
            catch (Exception ex)
            {
                Log.Warn("OSX version not recognized: " + ex.Message);
            }

            return systemVersion;
        }
        
        public static bool IsWindowsArm()
        {
            // A failed call throws with the last Win32 error, which CheckLottieSupport catches and
            // turns into false.
            if (!IsWow64Process2(Process.GetCurrentProcess().Handle, out var processMachine, out var nativeMachine ))
            {
                throw new Win32Exception(Marshal.GetLastWin32Error());
            }
            
            // Only the native machine is checked, so an x64 process emulated on ARM hardware still
            // counts as ARM.
            var result = nativeMachine switch {
                ImageFileMachineARM => true,
                ImageFileMachineThumb => true,
                ImageFileMachineARMNT => true,
                ImageFileMachineARM64 => true,
                _ => false
            };
            
            if (result)
            {
                Log.Info("ARM windows detected: NativeMachine=0x{0:X4}, ProcessMachine=0x{1:X4}", nativeMachine, processMachine);
            }

            return result;
        }
    }
}
