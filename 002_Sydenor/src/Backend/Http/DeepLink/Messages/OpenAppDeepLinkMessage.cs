/*
 * Message for the open-app host; it reads no parameters beyond the base checks.
 */
using System;

namespace Sydenor.Backend.Http.DeepLink.Messages
{
   public class OpenAppDeepLinkMessage : BaseSydenorDeepLinkMessage
   {
      public const string UriHostAction = "open-app";

      public OpenAppDeepLinkMessage(Uri uri) : base("open-app", uri)
      {
      }
   }
}
