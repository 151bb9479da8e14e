/*
 * Turns an action link from the server into app behaviour. When Process runs, a URL that the deep
 * link processor accepts as an absolute, supported deep link is handled in the app. Any other
 * non-empty URL is handed to the URL opener, and an empty one does nothing. The parameterless
 * members resolve the processor and opener from IoC on each call, while the internal overload
 * takes them as arguments.
 */
using System;
using System.Threading.Tasks;
using Caliburn.Micro;
using Sydenor.Backend.Http.DeepLink;
using Sydenor.Backend.Sys.Url;

namespace Sydenor.Backend.Sys
{
    /// <summary>
    /// An action link sent by the server: an app deep link is handed to the deep link processor,
    /// any other address is opened in the browser.
    /// </summary>
    public class RemoteAppAction
    {
        public string ActionUrl { get; }
        public string ActionTitle { get; }

        public RemoteAppAction(string actionUrl, string actionTitle = null)
        {
            ActionUrl = actionUrl;
            ActionTitle = actionTitle;
        }

        /// <summary>
        /// A null contract gives a null URL and title, so Process then does nothing.
        /// </summary>
        public RemoteAppAction(ArApp.Bff.Model.Basic.RemoteAppActionContractData data) : this(data?.ActionUrl, data?.ActionTitle)
        {
        }

        /// <summary>
        /// False when no deep link processor is registered, so the link is then treated as a web
        /// address.
        /// </summary>
        public bool IsDeeplink => IsDeepLink(IoC.Get<DeepLinkProcessor>(), ActionUrl);

        public Task Process() => Process(IoC.Get<DeepLinkProcessor>(), IoC.Get<IUrlOpener>());

        internal Task Process(DeepLinkProcessor deepLinkProcessor, IUrlOpener urlOpener)
        {
            if (string.IsNullOrEmpty(ActionUrl))
            {
                return Task.CompletedTask;
            }

            if (IsDeepLink(deepLinkProcessor, ActionUrl))
            {
                // Deep link handling is started synchronously and the returned task is already
                // complete, so callers cannot await its result.
                deepLinkProcessor.ProcessDeepLink(new Uri(ActionUrl));
                return Task.CompletedTask;
            }

            // Only this path returns the opener's task, so only browser opens can be awaited or
            // fail asynchronously.
            return urlOpener.OpenUrlAsync(ActionUrl);
        }

        private static bool IsDeepLink(DeepLinkProcessor deepLinkProcessor, string url) =>
            deepLinkProcessor != null && Uri.TryCreate(url, UriKind.Absolute, out var uri) && deepLinkProcessor.IsSupportedDeepLink(uri);
    }
}
