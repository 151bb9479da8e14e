using System;
using UnityEngine;

namespace Sydenor.Backend.Http.DeepLink.Receiver
{
   /// <summary>
   ///    BasicDeepLinkReceiver receives only Unity inner deep links caused by
   ///    Application.deepLinkActivated event.
   /// </summary>
   public class BasicDeepLinkReceiver : BaseDeepLinkReceiver, IDisposable
   {
      /// <summary>
      ///    BasicDeepLinkReceiver constructor
      /// </summary>
      public BasicDeepLinkReceiver()
      {
         // Subscribing first and then replaying absoluteURL covers a link that launched the app as
         // well as links arriving while it runs.
         Application.deepLinkActivated += OnDeepLinkReceived;

         // Empty means the app was not started from a link, so nothing is raised.
         if (!string.IsNullOrEmpty(Application.absoluteURL))
         {
            OnDeepLinkReceived(Application.absoluteURL);
         }
      }

      /// <summary>
      ///    IDisposable implementation
      /// </summary>
      public void Dispose()
      {
         Application.deepLinkActivated -= OnDeepLinkReceived;
      }
   }
}
