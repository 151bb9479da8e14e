using System;
using Caliburn.Micro;
using NLog;
using Sydenor.Backend.Http.DeepLink.Messages;
using Sydenor.Backend.Http.DeepLink.Receiver;
using Sydenor.Backend.Http.DeepLink.Resolver;
using PeldaRia.Logging;

namespace Sydenor.Backend.Http.DeepLink
{
   /// <summary>
   ///    Concrete class responsible for listening for incoming Sydenor deep links and processing them
   /// </summary>
   public class DeepLinkProcessor : IDeepLinkProcessor, IDisposable
   {
      /// <summary>
      ///    Standard Sydenor logger
      /// </summary>
      private static readonly ILogger Log = SydenorLogger.GetLogger();

      /// <summary>
      ///    Event aggregator service
      /// </summary>
      private readonly IEventAggregator messenger;

      /// <summary>
      ///    Receiver to listen to incoming URLS
      /// </summary>
      private readonly IDeepLinkReceiver receiver;

      /// <summary>
      ///    Resolver to convert processed deep link to the message for aggregator
      /// </summary>
      private readonly IDeepLinkResolver resolver;

      /// <summary>
      ///    The constructor of the class
      /// </summary>
      /// <param name="receiver">Receiver (best to use Singleton pattern for IDeepLinkMessage factory)</param>
      /// <param name="resolver">Resolver (best to use Singleton pattern for IDeepLinkMessage factory)</param>
      /// <param name="messenger">Event aggregator (best to use Singleton pattern for IDeepLinkMessage factory)</param>
      public DeepLinkProcessor(IDeepLinkReceiver receiver, IDeepLinkResolver resolver, IEventAggregator messenger)
      {
         // A null resolver is reported as an ArgumentException whose message is the parameter
         // name, unlike the other two arguments.
         this.messenger = messenger ?? throw new ArgumentNullException(nameof(messenger));
         this.receiver = receiver ?? throw new ArgumentNullException(nameof(receiver));
         this.resolver = resolver ?? throw new ArgumentException(nameof(resolver));

         // Subscribing before reading LastReceivedDeepLink means a link raised after this line
         // reaches the handler, while one received earlier is picked up as pending below.
         this.receiver.DeepLinkReceived += DeepLinkReceived;

         // A link the receiver saw before this processor existed becomes pending only if it parses
         // as absolute and passes the resolver's scheme check.
         if (Uri.TryCreate(this.receiver.LastReceivedDeepLink, UriKind.Absolute, out Uri possiblePendingDeepLink) &&
             resolver.IsSupportedDeepLink(possiblePendingDeepLink))
         {
            PendingDeepLink = possiblePendingDeepLink;
         }
      }

      /// <summary>
      ///    Flag indicating whether there is a pending external deep link
      /// </summary>
      public bool HasPendingDeepLink => PendingDeepLink != null;

      /// <summary>
      ///    Pending deep link coming from Unity
      /// </summary>
      public Uri PendingDeepLink
      { get; private set; }

      /// <summary>
      ///    External Ui which requests navigation to a specific place, such as start route, buy subscription, etc.
      /// </summary>
      public event Action<Uri> ExternalDeepLinkReceived;

      /// <summary>
      ///    Removes the stored pending deeplink value.
      /// </summary>
      public void DiscardPendingDeepLink()
      {
         PendingDeepLink = null;
      }

      /// <summary>
      ///    Process input deep link
      /// </summary>
      /// <param name="uri">Uri</param>
      public bool ProcessDeepLink(Uri uri)
      {
         // Returns true only when a message was resolved and published; every exception is logged
         // or swallowed and turned into false, so callers never see a throw.
         try
         {
            IDeepLinkMessage possibleMessage = resolver.ResolveDeepLink(uri);
            messenger.PublishOnUIThread(possibleMessage);

            return true;
         }
         catch (ArgumentNullException ex)
         {
            //Fail silently, null `uri` was passed by the caller
            Log.Error(ex, ex.Message);
            return false;
         }
         catch (Exception ex)
         {
            //Fail silently, we don't want to cause problems in the app
            //when malformed deeplink is provided
            if (!(ex is ArgumentException) ||
                ex.Source != nameof(IDeepLinkResolver) ||
                uri.Host != "FB")
            {
               Log.Error(ex, ex.Message);
            }

            return false;
         }
         finally
         {
            // Runs on success and failure alike, so a pending link is consumed once even when it
            // is malformed and cannot loop. Comparison uses Uri equality, so another instance with
            // the same address also clears it.
            if (uri == PendingDeepLink)
            {
               DiscardPendingDeepLink();
            }
         }
      }

      /// <summary>
      ///    IDisposable implementation
      /// </summary>
      public void Dispose()
      {
         receiver.DeepLinkReceived -= DeepLinkReceived;
      }

      /// <summary>
      ///    Is processable deep link url
      /// </summary>
      /// <param name="uri">Uri</param>
      public bool IsSupportedDeepLink(Uri uri)
      {
         return resolver.IsSupportedDeepLink(uri);
      }

      /// <summary>
      ///    Processes the stored pending deeplink, if there is one.
      /// </summary>
      public bool ProcessPendingDeepLink()
      {
         if (!HasPendingDeepLink)
         {
            return false;
         }

         // ProcessDeepLink clears PendingDeepLink in its finally block, so a second call here
         // returns false.
         return ProcessDeepLink(PendingDeepLink);
      }

      private void DeepLinkReceived(string uriString)
      {
         // Invalid or foreign-scheme strings are dropped without logging and without changing the
         // pending link.
         if (!Uri.TryCreate(uriString, UriKind.Absolute, out Uri uri) ||
             !resolver.IsSupportedDeepLink(uri))
         {
            return;
         }

         // Stored before raising the event so handlers can read or process it through
         // PendingDeepLink; a newer link replaces an unprocessed one.
         PendingDeepLink = uri;
         ExternalDeepLinkReceived?.Invoke(uri);
      }
   }
}
