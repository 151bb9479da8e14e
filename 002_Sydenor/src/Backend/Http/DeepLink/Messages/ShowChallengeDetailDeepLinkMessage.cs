/*
 * Message for the show-challenge-detail host; construction requires a non-blank challenge-id query
 * parameter.
 */
using System;

namespace Sydenor.Backend.Http.DeepLink.Messages
{
   public class ShowChallengeDetailDeepLinkMessage : BaseSydenorDeepLinkMessage
   {
      public const string UriHostAction = "show-challenge-detail";
      private const string ChallengeIdParameterCaption = "challenge-id";

      public string ChallengeId { get; }

      public ShowChallengeDetailDeepLinkMessage(Uri uri) : base("show-challenge-detail", uri)
      {
         // The challenge-id is stored as a string. A missing query, a missing key or a
         // whitespace-only value throws ArgumentException instead of yielding an empty id.
         if (!TryGetParameter(ParseParametersFromUri(uri), ChallengeIdParameterCaption, out string challengeName))
         {
            throw new ArgumentException(
               $"Cannot process deeplink: '{uri.Host}'. Missing parameter: 'challenge-id' in the url: {uri.OriginalString}");
         }

         ChallengeId = challengeName;
      }
   }
}
