/*
 * Message for the connect-strava host; it reads no parameters, only the base scheme and host
 * checks.
 */
using System;

namespace Sydenor.Backend.Http.DeepLink.Messages
{
   public class ConnectStravaDeepLinkMessage : BaseSydenorDeepLinkMessage
   {
      public const string UriHostAction = "connect-strava";

      public ConnectStravaDeepLinkMessage(Uri uri) : base("connect-strava", uri)
      {
      }
   }
}
