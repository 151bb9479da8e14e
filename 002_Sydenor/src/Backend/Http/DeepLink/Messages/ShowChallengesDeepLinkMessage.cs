/*
 * Message for the show-challenges host; it reads no parameters beyond the base scheme and host
 * checks.
 */
using System;

namespace Sydenor.Backend.Http.DeepLink.Messages
{
   public class ShowChallengesDeepLinkMessage : BaseSydenorDeepLinkMessage
   {
      public const string UriHostAction = "show-challenges";

      public ShowChallengesDeepLinkMessage(Uri uri) : base("show-challenges", uri)
      {
      }
   }
}
