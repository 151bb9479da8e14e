using System;
using System.Runtime.InteropServices;

namespace Sydenor.Utils
{
    /// <summary>
    /// Hides whichever top-level window is active at the moment of the call, so it assumes the
    /// Unity player window has focus then.
    /// </summary>
    public static class WindowsSysCall
    {
        /// reference - https://learn.microsoft.com/en-us/windows/win32/api/winuser/nf-winuser-showwindow
        const int HideWindowCommand = 0;

        /// reference - https://learn.microsoft.com/en-us/windows/win32/api/winuser/nf-winuser-getactivewindow
		[DllImport("user32.dll", EntryPoint = "GetActiveWindow")]
        private static extern IntPtr GetActiveWindow();

        [DllImport("user32.dll", EntryPoint = "ShowWindow")]
        private static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);

        public static void HideUnityMainWindow()
        {
            var handle = GetActiveWindow();
            // GetActiveWindow returns zero when no window of this thread is active; nothing is
            // hidden in that case.
            if (handle != IntPtr.Zero)
                ShowWindow(handle, HideWindowCommand);
        }
    }
}
