using System;
using Sydenor.Backend.Http.DeepLink.Messages;

namespace Sydenor.Backend.Http.DeepLink.Receiver
{
   /// <summary>
   ///    Receiver for Windows based on command line arguments and WindowsAppSingleton class
   /// </summary>
   public class WindowsDeepLinkReceiver : BaseDeepLinkReceiver, IDisposable
   {
      /// <summary>
      ///    Constructor of the class
      /// </summary>
      public WindowsDeepLinkReceiver()
      {
         // Every argument with the app scheme is raised in order, so with several, the last one
         // ends up as LastReceivedDeepLink.
         foreach (string s in Environment.GetCommandLineArgs())
         {
            if (Uri.TryCreate(s, UriKind.Absolute, out Uri uri)
                && uri.Scheme == BaseSydenorDeepLinkMessage.SydenorUriScheme)
            {
               // uri.ToString() passes on the unescaped canonical form, not the raw argument text.
               OnDeepLinkReceived(uri.ToString());
            }
         }

         // Subscribed after the command-line scan, so arguments arriving later through the
         // singleton are handled by the event instead.
         WindowsAppSingleton.DeepLinkArgsReceived += OnDeepLinkReceived;
      }

      /// <summary>
      ///    IDisposable implementation
      /// </summary>
      public void Dispose()
      {
         WindowsAppSingleton.DeepLinkArgsReceived -= OnDeepLinkReceived;
      }
   }
}
