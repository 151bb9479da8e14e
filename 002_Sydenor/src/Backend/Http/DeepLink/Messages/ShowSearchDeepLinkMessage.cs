/*
 * Message for the show-search host; it reads no parameters, only the base checks.
 */
using System;

namespace Sydenor.Backend.Http.DeepLink.Messages
{
   public class ShowSearchDeepLinkMessage : BaseSydenorDeepLinkMessage
   {
      public const string UriHostAction = "show-search";

      public ShowSearchDeepLinkMessage(Uri uri) : base("show-search", uri)
      {
      }
   }
}
