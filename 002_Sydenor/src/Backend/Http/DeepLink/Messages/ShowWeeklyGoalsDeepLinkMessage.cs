/*
 * Message for the show-weekly-goals host; it reads no parameters beyond the base scheme and host
 * checks.
 */
using System;

namespace Sydenor.Backend.Http.DeepLink.Messages
{
   public class ShowWeeklyGoalsDeepLinkMessage : BaseSydenorDeepLinkMessage
   {
      public const string UriHostAction = "show-weekly-goals";

      public ShowWeeklyGoalsDeepLinkMessage(Uri uri) : base("show-weekly-goals", uri)
      {
      }
   }
}
