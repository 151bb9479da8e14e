/*
 * Message for the show-loyalty-programme host; it reads no parameters beyond the base scheme and
 * host checks.
 */
using System;

namespace Sydenor.Backend.Http.DeepLink.Messages
{
   public class ShowLoyaltyProgrammeDeepLinkMessage : BaseSydenorDeepLinkMessage
   {
      public const string UriHostAction = "show-loyalty-programme";

      public ShowLoyaltyProgrammeDeepLinkMessage(Uri uri) : base("show-loyalty-programme", uri)
      {
      }
   }
}
