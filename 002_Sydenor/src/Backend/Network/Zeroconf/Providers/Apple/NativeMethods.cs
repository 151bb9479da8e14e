/*
 * Declares the P/Invoke surface of a native browsing bridge. CVTBonjourBridgeCreate takes four
 * callbacks (state change, service added, removed and updated) and returns the handle that the
 * start, stop, resolve and destroy calls take. Resolve takes its own resolved and failed callbacks
 * on each call. Added, removed and updated events carry their devices as one JSON string. Every
 * string crosses the boundary as a null-terminated ANSI C string (LPStr), in both directions.
 */
using System;
using System.Runtime.InteropServices;

namespace Sydenor.Backend.Network.Zeroconf.Providers.Apple
{
    /// <summary>
    /// Explicit values matter because the native side reports state as a plain integer, so each
    /// number must match its native counterpart.
    /// </summary>
    public enum NativeBonjourBrowserState
    {
        None = 0,
        SetUp = 1,
        Ready = 2,
        Canceled = 3,
        Failed = 4,
        Waiting = 5
    }

    /// <summary>
    /// Values are implicit (None 0, IPv4 1, IPv6 2), so reordering the members would change the
    /// numbers the native side sends.
    /// </summary>
    public enum NativeIpAddressType
    {
        None,
        IPv4,
        IPv6,
    }

    public static class NativeMethods
    {
        private const string DllImportName = "CVTBonjourBridge";

        /// <summary>
        /// Each delegate instance handed to native code must stay referenced on the managed side as
        /// long as native code may call it, or the garbage collector can reclaim it.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void BrowserStateChangedCallBack(IntPtr bridge, NativeBonjourBrowserState state, int errorCode);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void ServiceAddedCallback(
                IntPtr bridge,
                [MarshalAs(UnmanagedType.LPStr)]
                string devicesJson
            );

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void ServiceRemovedCallback(
                IntPtr bridge,
                [MarshalAs(UnmanagedType.LPStr)]
                string devicesJson
            );

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void ServiceResolveFailedCallback(
                IntPtr bridge,
                [MarshalAs(UnmanagedType.LPStr)]
                string serviceName,
                [MarshalAs(UnmanagedType.LPStr)]
                string type,
                [MarshalAs(UnmanagedType.LPStr)]
                string domain,
                int errorCode
            );

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void ServiceResolvedCallback(
                IntPtr bridge,
                [MarshalAs(UnmanagedType.LPStr)]
                string serviceName,
                [MarshalAs(UnmanagedType.LPStr)]
                string type,
                [MarshalAs(UnmanagedType.LPStr)]
                string domain,
                [MarshalAs(UnmanagedType.LPStr)]
                string ipAddress,
                NativeIpAddressType ipAddressType,
                int port
            );

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void ServiceUpdatedCallback(
                IntPtr bridge,
                [MarshalAs(UnmanagedType.LPStr)]
                string devicesJson
            );

        /// <summary>
        /// The returned handle is the first argument of every other bridge call and is released
        /// through CVTBonjourBridgeDestroy.
        /// </summary>
        [DllImport(DllImportName)]
        public static extern IntPtr CVTBonjourBridgeCreate(
            BrowserStateChangedCallBack stateChangedCallback,
            ServiceAddedCallback serviceAddedCallback,
            ServiceRemovedCallback serviceRemovedCallback,
            ServiceUpdatedCallback serviceUpdatedCallback);

        [DllImport(DllImportName)]
        public static extern void CVTBonjourBridgeDestroy(IntPtr nativeBrowser);

        [DllImport(DllImportName)]
        public static extern void CVTBonjourBridgeStopBrowsing(IntPtr nativeBrowser);

        [DllImport(DllImportName)]
        public static extern void CVTBonjourBridgeStartBrowsing(
            IntPtr nativeBrowser,
            [MarshalAs(UnmanagedType.LPStr)] string serviceType,
            [MarshalAs(UnmanagedType.LPStr)] string searchDomain);

        /// <summary>
        /// With no MarshalAs, the bool return uses the default four-byte BOOL marshalling; the two
        /// resolve callbacks passed here are per call, not registered at creation.
        /// </summary>
        [DllImport(DllImportName)]
        public static extern bool CVTBonjourBridgeResolveService(
            IntPtr nativeBrowser,
            [MarshalAs(UnmanagedType.LPStr)] string serviceName,
            [MarshalAs(UnmanagedType.LPStr)] string serviceType,
            [MarshalAs(UnmanagedType.LPStr)] string searchDomain,
            ServiceResolvedCallback serviceResolvedCallback,
            ServiceResolveFailedCallback serviceResolveFailedCallback
        );
    }
}
