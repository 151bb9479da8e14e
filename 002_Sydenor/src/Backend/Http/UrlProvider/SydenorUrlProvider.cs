using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Sydenor.Backend.Http.UrlProvider
{
    public enum SydenorPortal
    {
        SydenorCom,
        RidersPortal,
        AccountPortal
    }

    /// <summary>
    /// A page of one of the web portals; "{0}", "{1}" in the path take the arguments.
    /// </summary>
    public abstract class SydenorUrl
    {
        public SydenorPortal Portal { get; }
        public string Path { get; }

        protected SydenorUrl(SydenorPortal portal, string path)
        {
            Portal = portal;
            Path = path;
        }
    }

    /// <summary>
    /// A page anyone may open.
    /// </summary>
    public class SydenorPublicUrl : SydenorUrl
    {
        public SydenorPublicUrl(SydenorPortal portal, string path) : base(portal, path)
        {
        }
    }

    /// <summary>
    /// A page that needs the user signed in on the portal.
    /// </summary>
    public class SydenorAuthUrl : SydenorUrl
    {
        public SydenorAuthUrl(SydenorPortal portal, string path) : base(portal, path)
        {
        }

        /// <summary>
        /// The same page without signing in; the portal asks for login itself.
        /// </summary>
        public SydenorPublicUrl ToPublic() => new SydenorPublicUrl(Portal, Path);
    }

    /// <summary>
    /// Builds the addresses of the web portals. Each portal has a composer that knows its host and,
    /// for pages that need the user, how to sign the user in.
    /// </summary>
    public interface ISydenorUrlComposer
    {
        SydenorPortal Portal { get; }

        Uri BaseUri { get; }

        Task<Uri> ComposeAuthUrlAsync(Uri target);
    }

    public class SydenorUrlProvider
    {
        private readonly Dictionary<SydenorPortal, ISydenorUrlComposer> composers;

        public SydenorUrlProvider(params ISydenorUrlComposer[] composers)
        {
            this.composers = composers.ToDictionary(c => c.Portal);
        }

        public Uri GetPublicUrl(SydenorPublicUrl url, params object[] args) => Compose(url, args);

        public Task<Uri> GetAuthUrl(SydenorAuthUrl url, params object[] args) =>
            composers[url.Portal].ComposeAuthUrlAsync(Compose(url, args));

        /// <summary>
        /// The address to show to the user: host and path, without scheme.
        /// </summary>
        public string GetPrettyUrl(SydenorUrl url)
        {
            var uri = Compose(url, Array.Empty<object>());
            return (uri.Host + uri.AbsolutePath).TrimEnd('/');
        }

        /// <summary>
        /// A portal address gets the user signed in; any other address stays as it is.
        /// </summary>
        public Task<Uri> EnrichUrlWithAuth(Uri url)
        {
            var composer = composers.Values.FirstOrDefault(c => string.Equals(c.BaseUri.Host, url.Host, StringComparison.OrdinalIgnoreCase));
            return composer == null ? Task.FromResult(url) : composer.ComposeAuthUrlAsync(url);
        }

        private Uri Compose(SydenorUrl url, object[] args)
        {
            var path = args == null || args.Length == 0 ? url.Path : string.Format(url.Path, args.Select(a => (object)Uri.EscapeDataString(a?.ToString() ?? "")).ToArray());
            return new Uri(composers[url.Portal].BaseUri, path);
        }
    }
}
