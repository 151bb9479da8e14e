/*
 * Binds a native zero-configuration adapter through Cdecl P/Invoke calls. CreateDnsZeroConfAdapter
 * returns a handle that every other call takes until DestroyDnsZeroConfAdapter releases it. Event
 * and discovery callbacks are registered through separate setters rather than at creation.
 * StartScan takes a service type and StopScan takes only the handle. Each discovered service comes
 * back through DiscoveryCallback as its own set of strings and numbers.
 */
using System;
using System.Runtime.InteropServices;

namespace Sydenor.Backend.Network.Zeroconf.Providers.Windows
{
    public static class NativeMethods
    {
        private const string Dll = "DnsZeroConfLib";

        [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr CreateDnsZeroConfAdapter();

        [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
        public static extern void DestroyDnsZeroConfAdapter(IntPtr handle);

        /// <summary>
        /// The delegate passed here must stay referenced on the managed side while the adapter may
        /// still invoke it, or the garbage collector can collect it.
        /// </summary>
        [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
        public static extern void DnsZeroConfAdapter_SetEventCallback(
                IntPtr handle,
                EventCallback cb
            );

        [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
        public static extern void DnsZeroConfAdapter_SetDiscoveryCallback(
                IntPtr handle,
                DiscoveryCallback cb
            );

        [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
        public static extern void DnsZeroConfAdapter_StartScan(
            IntPtr handle,
            [MarshalAs(UnmanagedType.LPStr)]
            string serviceType
        );


        [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
        public static extern void DnsZeroConfAdapter_StopScan(IntPtr handle);

        // Callback definitions
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void EventCallback(IntPtr handle, int eventType);

        /// <summary>
        /// svcUuidArray arrives as a raw pointer with svcUuidCount elements, so the handler must
        /// read it during the call itself. Both IPv4 and IPv6 addresses come as separate strings.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void DiscoveryCallback(
                IntPtr handle,
                [MarshalAs(UnmanagedType.LPStr)]
                string fullname,
                [MarshalAs(UnmanagedType.LPStr)]
                string host,
                [MarshalAs(UnmanagedType.LPStr)]
                string manufacturerData,
                [MarshalAs(UnmanagedType.LPStr)]
                string macAddress,
                [MarshalAs(UnmanagedType.LPStr)]
                string ipAddress,
                [MarshalAs(UnmanagedType.LPStr)]
                string ipAddressV6,
                int port,
                IntPtr svcUuidArray,
                int svcUuidCount,
                int serialNumber
            );
    }

    /// <summary>
    /// Implicit values: ScanStarted 0, ScanFailed 1, ScanFinished 2.
    /// </summary>
    public enum WindowsNativeBrowserStateType
    {
        ScanStarted, // Browser started watching
        ScanFailed,  // Browsing finished with a non-recoverable error
        ScanFinished // Browsing finished without an error
    }
}
