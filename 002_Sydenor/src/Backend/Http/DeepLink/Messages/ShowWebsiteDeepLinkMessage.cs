/*
 * Message for the show-website host; construction requires a non-blank url query parameter.
 */
using System;

namespace Sydenor.Backend.Http.DeepLink.Messages
{
   public class ShowWebsiteDeepLinkMessage : BaseSydenorDeepLinkMessage
   {
      public const string UriHostAction = "show-website";
      private const string UrlParameterCaption = "url";

      public string Url { get; }

      public ShowWebsiteDeepLinkMessage(Uri uri) : base("show-website", uri)
      {
         // The value is URL-decoded. An '&' inside the target url must be percent-encoded, because
         // the parser ends the value at the first '&'.
         if (!TryGetParameter(ParseParametersFromUri(uri), UrlParameterCaption, out string url))
         {
            throw new ArgumentException(
               $"Cannot process deeplink: '{uri.Host}'. Missing parameter: 'url' in the url: {uri.OriginalString}");
         }

         Url = url;
      }
   }
}
