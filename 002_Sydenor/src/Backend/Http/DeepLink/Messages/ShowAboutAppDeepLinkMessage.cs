/*
 * Message for the show-about-app host, with an optional integer animate-rate-button parameter.
 */
using System;

namespace Sydenor.Backend.Http.DeepLink.Messages
{
   public class ShowAboutAppDeepLinkMessage : BaseSydenorDeepLinkMessage
   {
      public const string UriHostAction = "show-about-app";

      public const string AnimateRateButtonParameterName = "animate-rate-button";

      public bool ShouldAnimateRateButton { get; private set; }

      public ShowAboutAppDeepLinkMessage(Uri uri) : base("show-about-app", uri)
      {
         // Only the integer 1 sets the flag. An absent, non-integer or other value, such as 0 or
         // 2, leaves it false without throwing.
         if (TryGetParameterAsInt(ParseParametersFromUri(uri), AnimateRateButtonParameterName, out int intResult))
         {
            ShouldAnimateRateButton = intResult == 1;
         }
      }
   }
}
