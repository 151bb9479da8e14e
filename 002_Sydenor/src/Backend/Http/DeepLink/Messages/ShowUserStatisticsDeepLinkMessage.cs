/*
 * Message for the show-user-statistics host; it reads no parameters beyond the base scheme and
 * host checks.
 */
using System;

namespace Sydenor.Backend.Http.DeepLink.Messages
{
   public class ShowUserStatisticsDeepLinkMessage : BaseSydenorDeepLinkMessage
   {
      public const string UriHostAction = "show-user-statistics";

      public ShowUserStatisticsDeepLinkMessage(Uri uri) : base("show-user-statistics", uri)
      {
      }
   }
}
