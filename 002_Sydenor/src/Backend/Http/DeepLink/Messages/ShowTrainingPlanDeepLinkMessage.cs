/*
 * Message for the show-training-plan host; construction requires an integer training-plan-id query
 * parameter.
 */
using System;

namespace Sydenor.Backend.Http.DeepLink.Messages
{
   public class ShowTrainingPlanDeepLinkMessage : BaseSydenorDeepLinkMessage
   {
      public const string UriHostAction = "show-training-plan";
      private const string TrainingPlanIdParameterCaption = "training-plan-id";

      public int TrainingPlanId { get; }

      public ShowTrainingPlanDeepLinkMessage(Uri uri) : base("show-training-plan", uri)
      {
         // The value must parse as an int: "training-plan-id=17" gives 17. An absent, blank,
         // non-numeric or out-of-range value throws ArgumentException.
         if (!TryGetParameterAsInt(ParseParametersFromUri(uri), TrainingPlanIdParameterCaption, out int trainingPlanId))
         {
            throw new ArgumentException(
               $"Cannot process deeplink: '{uri.Host}'. Missing parameter: 'training-plan-id' in the url: {uri.OriginalString}");
         }

         TrainingPlanId = trainingPlanId;
      }
   }
}
