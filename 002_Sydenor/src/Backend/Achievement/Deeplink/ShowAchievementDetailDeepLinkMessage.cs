using System;
using Sydenor.Backend.Http.DeepLink.Messages;

namespace Sydenor.Backend.Achievement.Deeplink
{
    public class ShowAchievementDetailDeepLinkMessage : BaseSydenorDeepLinkMessage
    {
        /// <summary>
        /// The host action of the received Uri to which the message adheres
        /// </summary>
        public const string UriHostAction = "show-achievement-detail";
        
        /// <summary>
        /// Caption of id parameter
        /// </summary>
        private const string AchievementIdParameterCaption = "achievement-id";

        /// <summary>
        /// Set only from the "achievement-id" query parameter.
        /// </summary>
        public string AchievementId
        {
            get;
        }

        /// <summary>
        /// Initializes the message from the given URI.
        /// </summary>
        public ShowAchievementDetailDeepLinkMessage(Uri uri) 
            : base(UriHostAction, uri)
        {
            // A link without the parameter throws ArgumentException, so this message never exists
            // without an id. The message text includes the host and the full link.
            if (!TryGetParameter(ParseParametersFromUri(uri), AchievementIdParameterCaption, out var achievementId))
            {
                throw new ArgumentException("Cannot process deeplink: '" + uri.Host + "'." +
                                            "Missing parameter: '" + AchievementIdParameterCaption + "' in the url: " + uri.OriginalString);
            }

            this.AchievementId = achievementId;
        }
    }
}
