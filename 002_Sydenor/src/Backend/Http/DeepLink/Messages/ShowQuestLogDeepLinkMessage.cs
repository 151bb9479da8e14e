/*
 * Message for the show-quest-log host; it reads no parameters beyond the base scheme and host
 * checks.
 */
using System;

namespace Sydenor.Backend.Http.DeepLink.Messages
{
   public class ShowQuestLogDeepLinkMessage : BaseSydenorDeepLinkMessage
   {
      public const string UriHostAction = "show-quest-log";

      public ShowQuestLogDeepLinkMessage(Uri uri) : base("show-quest-log", uri)
      {
      }
   }
}
