/*
 * Message for the show-garage host; it reads no parameters, only the base checks.
 */
using System;

namespace Sydenor.Backend.Http.DeepLink.Messages
{
   public class ShowGarageDeepLinkMessage : BaseSydenorDeepLinkMessage
   {
      public const string UriHostAction = "show-garage";

      public ShowGarageDeepLinkMessage(Uri uri) : base("show-garage", uri)
      {
      }
   }
}
