using PeldaRia.Configurations;
using UnityEngine;

namespace Sydenor.Backend.PlatformSpecific
{
    /// <summary>
    /// What differs between the platforms the app runs on. The device id comes from the given
    /// provider, else from the engine.
    /// </summary>
    public abstract class PlatformMethods
    {
        private readonly IDeviceIdProvider deviceIdProvider;

        protected PlatformMethods(IDeviceIdProvider deviceIdProvider = null)
        {
            this.deviceIdProvider = deviceIdProvider;
        }

        public static string GetPlatform() => Application.platform switch
        {
            RuntimePlatform.OSXEditor or RuntimePlatform.OSXPlayer => "osx",
            RuntimePlatform.WindowsEditor or RuntimePlatform.WindowsPlayer => "win",
            RuntimePlatform.IPhonePlayer => "ios",
            RuntimePlatform.Android => "android",
            RuntimePlatform.tvOS => "tvos",
            _ => "unknown"
        };

        public virtual void Init()
        {
        }

        public string GetApplicationVersionWithBuild() => BuildConfig.GetInstance().BuildNumber;

        public string DeviceId() => deviceIdProvider?.GetDeviceId() ?? SystemInfo.deviceUniqueIdentifier;

        public virtual bool ShouldCheckLocationPermission() => false;

        public virtual bool CheckBluetoothPermission() => true;

        public virtual void AskBluetoothPermission()
        {
        }

        /// <summary>
        /// Desktop only: a deep link opened while the app is in the background shows the app.
        /// </summary>
        public virtual void BringAppWindowToFront()
        {
        }
    }

    public class WindowsPlatformMethods : PlatformMethods
    {
    }

    public class MacPlatformMethods : PlatformMethods
    {
    }

    public class IOSPlatformMethods : PlatformMethods
    {
        public IOSPlatformMethods(IDeviceIdProvider deviceIdProvider) : base(deviceIdProvider)
        {
        }
    }

    public class TVOSPlatformMethods : PlatformMethods
    {
        public TVOSPlatformMethods(IDeviceIdProvider deviceIdProvider) : base(deviceIdProvider)
        {
        }
    }

    /// <summary>
    /// Bluetooth scanning needs the user's consent on Android; the engine's permission dialog
    /// is not part of this build, so the check reports it as given.
    /// </summary>
    public class AndroidPlatformMethods : PlatformMethods
    {
        public override bool ShouldCheckLocationPermission() => true;
    }
}
