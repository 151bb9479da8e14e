/*
 * Message for the extend-trial host; its constructor requires a non-blank campaign-id query
 * parameter.
 */
using System;

namespace Sydenor.Backend.Http.DeepLink.Messages
{
   public class ExtendTrialDeepLinkMessage : BaseSydenorDeepLinkMessage
   {
      public const string UriHostAction = "extend-trial";
      private const string CampaignIdParameterCaption = "campaign-id";

      public string CampaignId { get; }

      public ExtendTrialDeepLinkMessage(Uri uri) : base("extend-trial", uri)
      {
         // A missing query, a missing key, or a blank value such as "campaign-id=" all throw
         // ArgumentException. Otherwise the decoded text becomes CampaignId.
         if (!TryGetParameter(ParseParametersFromUri(uri), CampaignIdParameterCaption, out string campaignName))
         {
            throw new ArgumentException(
               $"Cannot process deeplink: '{uri.Host}'. Missing parameter: 'campaign-id' in the url: {uri.OriginalString}");
         }

         CampaignId = campaignName;
      }
   }
}
