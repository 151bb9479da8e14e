/*
 * Static queries over Unity's Application and Screen that classify the device, read fresh on every
 * call. Mobile means Android or iOS, and desktop is anything neither mobile nor tvOS. Mobile
 * devices split into phones and tablets by the screen diagonal in inches, and desktops count as
 * big by native pixel height.
 */
using UnityEngine;

namespace PeldaRia.UI.Util
{
    /// <summary>
    /// What device the app runs on, and its screen.
    /// </summary>
    public static class Platform
    {
        /// <summary>
        /// Screens with a diagonal under this many inches count as phones.
        /// </summary>
        private const float PhoneMaxDiagonalInches = 7f;

        /// <summary>
        /// Desktop screens at least this many pixels high count as big.
        /// </summary>
        private const int BigDesktopMinHeight = 1440;

        public static RuntimePlatform RuntimePlatform => Application.platform;

        public static bool IsEditor => Application.isEditor;

        public static bool IsAndroid => RuntimePlatform == RuntimePlatform.Android;

        public static bool IsIos => RuntimePlatform == RuntimePlatform.IPhonePlayer;

        public static bool IsTvOs => RuntimePlatform == RuntimePlatform.tvOS;

        /// <summary>
        /// The editor platform counts too, so the Windows editor reports Windows and desktop.
        /// </summary>
        public static bool IsWindows => RuntimePlatform is RuntimePlatform.WindowsPlayer or RuntimePlatform.WindowsEditor;

        public static bool IsMac => RuntimePlatform is RuntimePlatform.OSXPlayer or RuntimePlatform.OSXEditor;

        public static bool IsMobile => IsAndroid || IsIos;

        public static bool IsDesktop => !IsMobile && !IsTvOs;

        public static bool IsPhone => IsMobile && DiagonalInches < PhoneMaxDiagonalInches;

        public static bool IsTablet => IsMobile && !IsPhone;

        public static bool IsBigDesktop => IsDesktop && NativeScreenResolution.y >= BigDesktopMinHeight;

        /// <summary>
        /// Screen.dpi is 0 when Unity can't determine it, and 96 is assumed then.
        /// </summary>
        public static float Dpi => Screen.dpi > 0 ? Screen.dpi : 96f;

        public static Vector2 ScreenResolution => new Vector2(Screen.width, Screen.height);

        public static Vector2 NativeScreenResolution => new Vector2(Screen.currentResolution.width, Screen.currentResolution.height);

        public static Rect SafeArea => Screen.safeArea;

        /// <summary>
        /// In the editor the answer comes from UIScreen.EditorPlatformType instead of the running
        /// platform.
        /// </summary>
        public static PlatformType Type() => IsEditor ? UIScreen.EditorPlatformType : IsTvOs ? PlatformType.TvOS : IsMobile ? PlatformType.Mobile : PlatformType.Desktop;

        /// <summary>
        /// Pixel diagonal over dots per inch, so 1080×2400 at 400 dpi gives about 2632 / 400 ≈ 6.6
        /// inches, a phone.
        /// </summary>
        private static float DiagonalInches => NativeScreenResolution.magnitude / Dpi;
    }
}
