/*
 * Message for the show-career host; it reads no parameters, only the base checks.
 */
using System;

namespace Sydenor.Backend.Http.DeepLink.Messages
{
   public class ShowCareerDeepLinkMessage : BaseSydenorDeepLinkMessage
   {
      public const string UriHostAction = "show-career";

      public ShowCareerDeepLinkMessage(Uri uri) : base("show-career", uri)
      {
      }
   }
}
