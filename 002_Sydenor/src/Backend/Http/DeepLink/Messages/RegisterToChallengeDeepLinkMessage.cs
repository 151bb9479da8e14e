/*
 * Message for the register-challenge host; construction requires a non-blank challenge-id query
 * parameter.
 */
using System;

namespace Sydenor.Backend.Http.DeepLink.Messages
{
   public class RegisterToChallengeDeepLinkMessage : BaseSydenorDeepLinkMessage
   {
      public const string UriHostAction = "register-challenge";
      private const string ChallengeIdParameterCaption = "challenge-id";

      public string ChallengeId { get; }

      public RegisterToChallengeDeepLinkMessage(Uri uri) : base("register-challenge", uri)
      {
         // The value is kept as a string, not parsed as a number. Absence or a blank value throws
         // ArgumentException, so no instance exists without a ChallengeId.
         if (!TryGetParameter(ParseParametersFromUri(uri), ChallengeIdParameterCaption, out string challengeName))
         {
            throw new ArgumentException(
               $"Cannot process deeplink: '{uri.Host}'. Missing parameter: 'challenge-id' in the url: {uri.OriginalString}");
         }

         ChallengeId = challengeName;
      }
   }
}
