/*
 * Message for the show-profile host; it reads no parameters beyond the base scheme and host
 * checks.
 */
using System;

namespace Sydenor.Backend.Http.DeepLink.Messages
{
   public class ShowProfileDeepLinkMessage : BaseSydenorDeepLinkMessage
   {
      public const string UriHostAction = "show-profile";

      public ShowProfileDeepLinkMessage(Uri uri) : base("show-profile", uri)
      {
      }
   }
}
