/*
 * Wraps Windows API calls: SetThreadExecutionState keeps the machine and display awake or releases
 * that request, and GetActiveWindow with ShowWindow hides the active window.
 */
using System;
using System.Runtime.InteropServices;

namespace Sydenor.Utils
{
    public static class WindowsSysCall
    {
        /// reference - https://learn.microsoft.com/en-us/windows/win32/api/winuser/nf-winuser-showwindow
        const int HideWindowCommand = 0;

        /// reference - https://learn.microsoft.com/en-us/windows/win32/api/winuser/nf-winuser-getactivewindow
		[DllImport("user32.dll", EntryPoint = "GetActiveWindow")]
        private static extern IntPtr GetActiveWindow();

        /// <summary>
        /// Called with HideWindowCommand, whose value 0 is ShowWindow's hide command.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "ShowWindow")]
        private static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);

        /// reference - https://learn.microsoft.com/en-us/windows/win32/api/winbase/nf-winbase-setthreadexecutionstate
        [DllImport("kernel32.dll")]
        private static extern uint SetThreadExecutionState(uint esFlags);

        /// <summary>
        /// Continuous makes the requested state last until the next call; the system and display
        /// flags stop sleep and display turn-off.
        /// </summary>
        const uint EsContinuous = 0x80000000, EsSystemRequired = 0x1, EsDisplayRequired = 0x2;

        /// <summary>Keeps the system and the display awake (during a ride) until AllowEnergySaving; nothing off Windows.</summary>
        public static void PreventEnergySaving()
        {
            if (OperatingSystem.IsWindows())
                SetThreadExecutionState(EsContinuous | EsSystemRequired | EsDisplayRequired);
        }

        public static void AllowEnergySaving()
        {
            // Passing Continuous alone clears the earlier system and display requirements.
            if (OperatingSystem.IsWindows())
                SetThreadExecutionState(EsContinuous);
        }

        public static void HideUnityMainWindow()
        {
            var handle = GetActiveWindow();
            // GetActiveWindow returns zero when the thread has no active window, and then nothing
            // is hidden.
            if (handle != IntPtr.Zero)
                ShowWindow(handle, HideWindowCommand);
        }
    }
}
