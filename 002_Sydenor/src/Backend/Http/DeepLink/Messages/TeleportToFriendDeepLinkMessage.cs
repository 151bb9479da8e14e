/*
 * Message for the teleport-to-friend host; construction requires a non-blank firebase-uid query
 * parameter.
 */
using System;

namespace Sydenor.Backend.Http.DeepLink.Messages
{
   public class TeleportToFriendDeepLinkMessage : BaseSydenorDeepLinkMessage
   {
      public const string UriHostAction = "teleport-to-friend";
      private const string FirebaseUIDParameterCaption = "firebase-uid";

      public string FirebaseUID { get; set; }

      public TeleportToFriendDeepLinkMessage(Uri uri) : base("teleport-to-friend", uri)
      {
         // A missing query, a missing key or a blank firebase-uid throws ArgumentException.
         // Otherwise the decoded value is stored as FirebaseUID.
         if (!TryGetParameter(ParseParametersFromUri(uri), FirebaseUIDParameterCaption, out string firebaseUID))
         {
            throw new ArgumentException(
               $"Cannot process deeplink: '{uri.Host}'. Missing parameter: 'firebase-uid' in the url: {uri.OriginalString}");
         }

         FirebaseUID = firebaseUID;
      }
   }
}
