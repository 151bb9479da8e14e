using System;
using Sydenor.Backend.Http.DeepLink.Messages;

namespace Sydenor.Backend.Achievement.Deeplink
{
    /// <summary>
    /// Handles the "show-visited-countries" host action. No parameters are read.
    /// </summary>
    public class ShowVisitedCountriesDeeplinkMessage : BaseSydenorDeepLinkMessage
    {
        /// <summary>
        /// The host action of the received Uri to which the message adheres
        /// </summary>
        public const string UriHostAction = "show-visited-countries";

        /// <summary>
        /// Initializes the message from the given URI.
        /// </summary>
        public ShowVisitedCountriesDeeplinkMessage(Uri uri)
            : base(UriHostAction, uri)
        {
        }
    }
}
