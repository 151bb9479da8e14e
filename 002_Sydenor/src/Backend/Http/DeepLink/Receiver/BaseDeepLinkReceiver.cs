using System;
using Caliburn.Micro;

namespace Sydenor.Backend.Http.DeepLink.Receiver
{
   /// <summary>
   ///    BaseDeepLinkReceiver abstract class
   /// </summary>
   public abstract class BaseDeepLinkReceiver : IDeepLinkReceiver
   {
      /// <summary>
      ///    Last received deep link (either internal, either external)
      /// </summary>
      public string LastReceivedDeepLink { get; private set; }

      /// <summary>
      ///    Raised when a deep link is received.
      /// </summary>
      public event Action<string> DeepLinkReceived;

      /// <summary>
      ///    Stores <paramref name="absoluteUrl" /> as the last received deep link and raises the
      ///    <see cref="DeepLinkReceived" /> event on the UI thread.
      /// </summary>
      /// <param name="absoluteUrl">The absolute deep link url.</param>
      protected void OnDeepLinkReceived(string absoluteUrl)
      {
         // Both the store and the event run on the UI thread, so a subscriber sees
         // LastReceivedDeepLink already updated; a call from another thread may complete before
         // this has run.
         Execute.OnUIThread(() =>
         {
            LastReceivedDeepLink = absoluteUrl;
            DeepLinkReceived?.Invoke(absoluteUrl);
         });
      }
   }
}
