using System;
using Sydenor.Backend.Http.DeepLink.Messages;

namespace Sydenor.Backend.Achievement.Deeplink
{
    /// <summary>
    /// Handles the "show-achievements" host action. No parameters are read.
    /// </summary>
    public class ShowAchievementsDeepLinkMessage : BaseSydenorDeepLinkMessage
    {
        /// <summary>
        /// The host action of the received Uri to which the message adheres
        /// </summary>
        public const string UriHostAction = "show-achievements";

        /// <summary>
        /// Initializes the message from the given URI.
        /// </summary>
        public ShowAchievementsDeepLinkMessage(Uri uri)
            : base(UriHostAction, uri)
        {
        }
    }
}
