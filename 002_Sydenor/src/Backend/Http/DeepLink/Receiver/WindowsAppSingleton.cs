using System;

namespace Sydenor.Backend.Http.DeepLink.Receiver
{
    /// <summary>
    /// The single running instance of the Windows app: deep link arguments that a later launch
    /// hands over to it are raised here.
    /// </summary>
    public static class WindowsAppSingleton
    {
        public static event Action<string> DeepLinkArgsReceived;
    }
}
