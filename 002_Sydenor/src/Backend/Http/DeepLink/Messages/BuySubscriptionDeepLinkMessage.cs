/*
 * Message for the buy-subscription host; it reads no parameters, only the base scheme and host
 * checks.
 */
using System;

namespace Sydenor.Backend.Http.DeepLink.Messages
{
   public class BuySubscriptionDeepLinkMessage : BaseSydenorDeepLinkMessage
   {
      public const string UriHostAction = "buy-subscription";

      public BuySubscriptionDeepLinkMessage(Uri uri) : base("buy-subscription", uri)
      {
      }
   }
}
