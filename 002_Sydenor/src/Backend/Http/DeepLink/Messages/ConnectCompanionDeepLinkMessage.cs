/*
 * Message for the connect-companion host; it reads no query parameters, so only the base checks
 * apply.
 */
using System;

namespace Sydenor.Backend.Http.DeepLink.Messages
{
   public class ConnectCompanionDeepLinkMessage : BaseSydenorDeepLinkMessage
   {
      public const string UriHostAction = "connect-companion";

      public ConnectCompanionDeepLinkMessage(Uri uri) : base("connect-companion", uri)
      {
      }
   }
}
