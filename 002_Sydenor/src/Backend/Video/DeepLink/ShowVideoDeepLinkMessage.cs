using System;
using Sydenor.Backend.Http.DeepLink.Messages;

namespace Sydenor.Backend.Video.DeepLink
{
    /// <summary>
    /// Plays the video at the "url" parameter; without it VideoUrl is null and ShowVideoResolver
    /// ignores the link.
    /// </summary>
    public class ShowVideoDeepLinkMessage : BaseSydenorDeepLinkMessage
    {
        public const string UriHostAction = "show-video";
        private const string UrlParameterCaption = "url";

        public string VideoUrl { get; }

        public ShowVideoDeepLinkMessage(Uri uri) : base(UriHostAction, uri)
        {
            VideoUrl = TryGetParameter(ParseParametersFromUri(uri), UrlParameterCaption, out string url) ? url : null;
        }
    }
}
