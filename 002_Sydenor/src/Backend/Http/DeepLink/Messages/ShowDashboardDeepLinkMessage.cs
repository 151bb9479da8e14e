/*
 * Message for the show-dashboard host; it reads no parameters beyond the base scheme and host
 * checks.
 */
using System;

namespace Sydenor.Backend.Http.DeepLink.Messages
{
   public class ShowDashboardDeepLinkMessage : BaseSydenorDeepLinkMessage
   {
      public const string UriHostAction = "show-dashboard";

      public ShowDashboardDeepLinkMessage(Uri uri) : base("show-dashboard", uri)
      {
      }
   }
}
